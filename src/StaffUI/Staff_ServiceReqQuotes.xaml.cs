/*
 * Wires the page's controls: tapping the call row dials the number shown in lbl_Call through a
 * platform call service, and the PDF button opens a file picker and shows the chosen file's name.
 */
namespace Civic.StaffUI {
	using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class Staff_ServiceReqQuotes : global::Xamarin.Forms.ContentPage {
		
		public Staff_ServiceReqQuotes() {
			this.InitializeComponent();
			var tapStackLayoutsupport_Call = new TapGestureRecognizer();
			// Runs after InitializeComponent, which creates st_Call from the XAML.
			st_Call.GestureRecognizers.Add(tapStackLayoutsupport_Call);
			tapStackLayoutsupport_Call.Tapped += (object e, EventArgs s) => {
				
				// The label is read at tap time, so the number dialed is whatever it shows then.
				DependencyService.Get<AppInterface.ICall>().callTo(lbl_Call.Text);
				
			};
			btn_pdf.Clicked += async(object e, EventArgs s) => {
				// Any exception thrown while picking is caught, so lbl_filename keeps its previous
				// text.
				try {
					var file = new Plugin.FilePicker.Abstractions.FileData();
					file = await Plugin.FilePicker.CrossFilePicker.Current.PickFile();
					var fileData = file.DataArray;
					lbl_filename.Text = file.FileName;
				} catch(Exception) {
					
				};
				
			};
		}
	}
}
