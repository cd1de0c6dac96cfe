using DataLibrary.Models;

namespace DevSesh.Views;

public partial class ViewProjectPage : ContentPage, IQueryAttributable
{
    /// <summary>
    /// Expression-bodied property, so every read builds a new DataTemplate; the factory lambda runs
    /// once per realised item, giving each session its own views and bindings.
    /// </summary>
    private static DataTemplate SessionTemplate => new DataTemplate(() =>
    {
        var colorBar = new BoxView { WidthRequest = 6 };
        // Bindings resolve against the item's BindingContext, so this must stay a SessionModel
        // property; nameof breaks the build if it is renamed.
        colorBar.SetBinding(BoxView.ColorProperty, nameof(SessionModel.Display_Color2));

        var clockInLabel = new Label();
        clockInLabel.SetBinding(Label.TextProperty, nameof(SessionModel.ClockIn));

        var clockInToClockOutLabel = new Label();
        clockInToClockOutLabel.SetBinding(Label.TextProperty, nameof(SessionModel.Display_ClockIn_To_ClockOut_TimeOnly));

        var numberOfTasksLabel = new Label();
        numberOfTasksLabel.SetBinding(Label.TextProperty, nameof(SessionModel.Display_NumberOfTasks));

        var timeElapsedLabel = new Label();
        timeElapsedLabel.SetBinding(Label.TextProperty, nameof(SessionModel.Display_TimeElapsed_TimeOnly));

        var details = new VerticalStackLayout
        {
            clockInLabel,
            clockInToClockOutLabel,
            numberOfTasksLabel,
            timeElapsedLabel
        };

        // Colour marker sits left of the stacked details.
        return new HorizontalStackLayout
        {
            colorBar,
            details
        };
    });
}
