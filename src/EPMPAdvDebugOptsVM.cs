using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// View model of the advanced debug options page. The page binds the route (SelectedIndex:
    /// WinAPI or WinAutoLogger) and the level (SelectedTraceLevelIndex: Information or Verbose) of
    /// WppOption.
    /// </summary>
    public class EPMPAdvDebugOptsVM : IAdvancedDebugOptionsUi
    {
        /// <summary>
        /// The debug model that the host hands the page.
        /// </summary>
        public DebugModel Model { get; set; }

        /// <summary>
        /// The WPP option of the model, or null when the model has none.
        /// </summary>
        public SelsarexWPPOptionModel WppOption
        {
            get
            {
                SelsarexDebugModel model = Model as SelsarexDebugModel;
                return model == null ? null : model.WppModel.SelectedOption;
            }
        }
    }
}
