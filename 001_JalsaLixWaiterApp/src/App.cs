/*
 * Builds the app's window around MainPage, titled from TillDemo, and gives it a title bar with an
 * emblem icon when TillDemo supplies an emblem path.
 */
namespace JalsaLix.Waiter.App
{
    public partial class App : global::Microsoft.Maui.Controls.Application
    {
        public App()
        {
            this.InitializeComponent();
        }

        protected override global::Microsoft.Maui.Controls.Window CreateWindow(global::Microsoft.Maui.IActivationState? activationState)
        {
            var title = TillDemo.Title;
            var window = new global::Microsoft.Maui.Controls.Window (new global::JalsaLix.Waiter.App.MainPage()) { Title = title};
            var emblemPath = TillDemo.EmblemPath;
            // A custom title bar is used only when there is an emblem to show in it
            if (emblemPath != null)
            {
                // The title bar repeats the window title next to the icon, loaded from the emblem
                // file path.
                window.TitleBar = new global::Microsoft.Maui.Controls.TitleBar { Title = title,
                                                                                 Icon = global::Microsoft.Maui.Controls.ImageSource.FromFile(emblemPath) };
            }
            return window;
        }
    }
}
