/*
 * Starts the app by storing the injected Firebase auth client in a static field and initializing
 * the app and ad controllers, so any page can reach them, then shows the shell as the main page.
 */
using DataLibrary.Controllers;
using DevSesh.Controllers;
using Firebase.Auth;

namespace DevSesh {
    public partial class App : Application {
        public static FirebaseAuthClient auth_client;

        public static AppController app_controller = new AppController();

        public static AdController ad_controller = new AdController();

        public static AccountController account_controller;

        public App(FirebaseAuthClient authClient) {
            this.InitializeComponent();
            auth_client = authClient;

            app_controller.Init();
            ad_controller.Init();
            // Constructed only after the app controller is initialized, because it receives that
            // controller.
            account_controller = new AccountController(app_controller);
            MainPage = new AppShell();
        }
    }
}
