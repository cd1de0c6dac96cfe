using Microsoft.Maui.Controls;

namespace DevSesh {
    public partial class App : global::Microsoft.Maui.Controls.Application {
        /// <summary>
        /// Assigned from the constructor argument, so it stays null until the first App instance is
        /// built; static readers must not run before that.
        /// </summary>
        public static global::Firebase.Auth.FirebaseAuthClient auth_client;

        public static global::DataLibrary.Controllers.AppController app_controller = new global::DataLibrary.Controllers.AppController();

        public static global::DevSesh.Controllers.AdController ad_controller = new global::DevSesh.Controllers.AdController();

        public static global::DevSesh.Controllers.AccountController account_controller;

        public App(global::Firebase.Auth.FirebaseAuthClient authClient) {
            this.InitializeComponent();
            auth_client = authClient;

            // Initialized before account_controller is created, because AccountController is
            // constructed from this instance.
            app_controller.Init();
            ad_controller.Init();
            account_controller = new global::DevSesh.Controllers.AccountController(app_controller);
            MainPage = new AppShell();
        }
    }
}
