/*
 * Hosts the options UI. On initialize it builds a fresh OptionsViewModel, which loads the config,
 * and binds it to the Gauntlet movie of that name on a layer that takes all input. On finalize it
 * removes the layer and drops both references.
 */
using MBOptionScreen.Attributes;
using MBOptionScreen.Attributes.v2;
using MBOptionScreen.Settings;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.Library;

namespace MixedGenderCompanions.Config
{
    class OptionsScreen : ScreenBase
    {
        private GauntletLayer _gauntletLayer;

        private OptionsViewModel _viewModel;

        
        protected override void OnInitialize()
        {
            base.OnInitialize();
            _viewModel = new OptionsViewModel();
            _gauntletLayer = new GauntletLayer(1);
            _gauntletLayer.LoadMovie("MixedGenderCompanionsOptionScreen", _viewModel);
            _gauntletLayer.InputRestrictions.SetInputRestrictions(true, InputUsageMask.All);
            AddLayer(_gauntletLayer);
        }

        protected override void OnFinalize()
        {
            base.OnFinalize();
            RemoveLayer(_gauntletLayer);
            _gauntletLayer = null;
            _viewModel = null;
        }
    }
}
