using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZalteLin.Pages;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace ZalteLin
{
    public class App : Application
    {
        public App()
        {
            // Not wrapped in a NavigationPage: the helpers test MainPage is Login, and Login sets
            // the NavigationPage itself once a domain works.
            MainPage = new Login();
        }

        /// <summary>
        /// Called by the platform's application before Forms is initialised; nothing here needs it yet.
        /// </summary>
        public static void Initialize()
        {
        }

        public ViewModelActivator Activatable { get; } = new ViewModelActivator();

        public void Activate()
        {
            Activatable.Activate();
        }
    }
}
