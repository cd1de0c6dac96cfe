using DataLibrary.BusinessLogic;
using DataLibrary.Models;
using DevSesh.Popups;

namespace DevSesh.Views;

public partial class ViewProjectPage : ContentPage, IQueryAttributable
{

    #region INITIALIZATION 
    public ViewProjectPage()
{
	InitializeComponent();

        Task.Run(() => BindingContext = new ViewProjectPageModel());
}

    /// <summary>
    /// Null whenever BindingContext holds something other than a ViewProjectPageModel.
    /// </summary>
    private ViewProjectPageModel? Model => BindingContext as ViewProjectPageModel;

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Only a "Project" navigation parameter is handled; any other query leaves the current
        // project unchanged.
        if (query.TryGetValue("Project", out var schedule))
        {
            var newProject = schedule as ProjectModel;
            Model!.UpdateProject(newProject!);
        }
    }
    #endregion
}
