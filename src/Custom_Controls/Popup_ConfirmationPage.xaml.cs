/*
 * A popup that shows a title and message, sized to the screen width, and closes with true from the
 * Yes button or false from No. Both constructors set the texts before Init copies them into the
 * labels.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using System;

namespace DevSesh.Custom_Controls;

public partial class Popup_ConfirmationPage : Popup
{
    private string _title = "Title";
	private string _message = "This is a message.";

	public Popup_ConfirmationPage()
	{
        Init();
	}
    /// <summary>
    /// Fields must be assigned before Init, because the labels read them only once there.
    /// </summary>
    public Popup_ConfirmationPage(string title, string message)
    {
        _title = title;
        _message = message;
        Init();
    }
    private void Init()
    {
        // This has to run first so that Layout_Grid and the labels exist.
        InitializeComponent();
        // MainDisplayInfo.Width is in physical pixels, while WidthRequest takes device-independent
        // units, so the width is divided by the density.
        Layout_Grid.WidthRequest = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
        Title_Label.Text = _title;
        Message_Label.Text = _message;
	}


    private void No()
    {
        // The boolean passed to Close becomes the popup's result for the caller.
        Close(false);
    }
    private void Yes()
    {
        Close(true);
    }


    private void No_Button_Clicked(object sender, EventArgs e)
    {
        No();
    }
    private void Yes_Button_Clicked(object sender, EventArgs e)
    {
        Yes();
    }
}
