/*
 * Shows a popup whose grid spans the main display's width and which closes with true when Start is
 * clicked or false when Cancel is clicked, giving the caller that result.
 */
using CommunityToolkit.Maui.Views;
using System;
using System.Threading.Tasks;

namespace DevSesh.Custom_Controls;

public partial class Popup_SessionSettings : Popup
{
	public Popup_SessionSettings()
	{
		InitializeComponent();

		// XAML bindings resolve against this popup's own members.
		BindingContext = this;

		Init();
	}

#region --Functions--
	private async Task Init()
	{
		// Width is the main display's width in device-independent units, so the grid spans the screen.
		Container_Grid.WidthRequest = Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Width / Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Density;
	}

	private void StartSession()
	{
		// True as the popup result marks a start rather than a cancel.
		Close( true );
	}

	private void Cancel()
	{
		Close( false );
	}

#endregion

#region --Handlers--
	private void StartSession_Button_Clicked(object sender, EventArgs e)
	{
		StartSession();
	}

	private void Cancel_Button_Clicked(object sender, EventArgs e)
	{
		Cancel();
	}
#endregion

}
