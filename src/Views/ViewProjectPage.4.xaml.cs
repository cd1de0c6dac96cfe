using Firebase.Auth.Providers;
using DataLibrary.Models;

namespace DevSesh.Views;

public partial class ViewProjectPage : ContentPage, IQueryAttributable
{
	public ViewProjectPage()
	{
		InitializeComponent();
	}


    void IQueryAttributable.ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Without the key the label keeps whatever text it already has; a value that is not a
        // string makes the cast throw.
        if (query.ContainsKey("ProjectName")) 
        {
            Lbl_ProjectName.Text = (string)query["ProjectName"];
        }
    }

    private static DataTemplate CreateTaskTemplate()
    {
        // The factory runs once per item, so every task card gets its own views bound to that
        // TaskModel.
        return new DataTemplate(() =>
        {
            var card = new Border
            {
                StrokeShape = new Microsoft.Maui.Controls.Shapes.Rectangle()
            };
            card.SetBinding(VisualElement.BackgroundColorProperty, nameof(TaskModel.Display_Color2));

            var grid = new Grid
            {
                Margin = new Thickness(10),
                VerticalOptions = LayoutOptions.Center
            };

            // Added first, this Entry shares the grid's single cell with the text stack, which
            // draws over it; InputTransparent keeps it from taking touches.
            grid.Children.Add(new Entry
            {
                IsEnabled = false,
                InputTransparent = true
            });

            var textStack = new VerticalStackLayout
            {
                VerticalOptions = LayoutOptions.Center
            };

            var nameLabel = new Label
            {
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold
            };
            nameLabel.SetBinding(Label.TextProperty, nameof(TaskModel.Name));
            textStack.Children.Add(nameLabel);

            var descriptionLabel = new Label
            {
                TextColor = Colors.White,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 2
            };
            descriptionLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, descriptionLabel.GetType());
            descriptionLabel.SetBinding(Label.TextProperty, nameof(TaskModel.Display_Description));
            textStack.Children.Add(descriptionLabel);

            grid.Children.Add(textStack);
            card.Content = grid;
            return card;
        });
    }
}
