/*
 * Defines the app's navigation shell and registers the project, developer, session and task pages
 * as routes keyed by their class names.
 */
namespace DevSesh {
    public partial class AppShell : Shell {
        public AppShell() {
            this.InitializeComponent();
            // Register routes to pages to allow Url-Navigation
            Routing.RegisterRoute(nameof(Views.NewProjectPage), typeof(Views.NewProjectPage));
            // Using nameof keeps each route string equal to its page class name, so navigating to
            // that name resolves to the registered page type.
            Routing.RegisterRoute(nameof(Views.ViewProjectPage), typeof(Views.ViewProjectPage));
            Routing.RegisterRoute(nameof(Views.EditDeveloperPage), typeof(Views.EditDeveloperPage));
            Routing.RegisterRoute(nameof(Views.ViewSessionPage), typeof(Views.ViewSessionPage));
            Routing.RegisterRoute(nameof(Views.EditSessionPage), typeof(Views.EditSessionPage));
            Routing.RegisterRoute(nameof(Views.NewTaskPage), typeof(Views.NewTaskPage));
        }
    }
}
