/*
 * Builds the visitor request page entirely in code: a row of two switches, a hidden activity
 * indicator, a hidden request form and a hidden request list. Switch toggles and the form's three
 * buttons are wired to the class's handlers, which show a section by changing its IsVisible.
 */
namespace TOWNSHIP_APP.ContentPages
{
    using System;
    using System.Net.Http;
    using Plugin.Settings;
    using Plugin.Settings.Abstractions;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using XLabs.Forms.Controls;

    public partial class VisitorRequest : ContentPage
    {
        private Switch VisitReq_switch;
        private Switch ViewReq_switch;
        private ActivityIndicator waitCycleVisitorReq;
        private StackLayout VisitorReq_layout;
        private Label VRlblDate;
        private DatePicker VR_date;
        private Label VRlblTime;
        private TimePicker VR_time;
        private Entry Edt_visitdays;
        private Entry Edt_Reasonvisit;
        private Entry Edt_visitname;
        private Entry Edt_visitmob;
        private Entry Edt_age;
        private Picker Pick_genderVIR;
        private Picker Pick_relationVIR;
        private Entry Edt_vehicleNo;
        private Button ButtunVRAddReq;
        private Button ButtunVRClear;
        private Button ButtunVRShowReq;
        private StackLayout VisitorViewReq_layout;
        private ListView VisitorviewReqlistView;

        /// <summary>
        /// The list's ItemsSource binds to ".", so the page's BindingContext itself must be the
        /// collection of requests to display.
        /// </summary>
        private void InitializeComponent()
        {
            double labelSmall = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            double entrySmall = Device.GetNamedSize(NamedSize.Small, typeof(Entry));
            double pickerSmall = Device.GetNamedSize(NamedSize.Small, typeof(Picker));
            Color buttonColor = Color.FromHex("#1E95EF");

            var root = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(5)
            };

            // Switches choosing between the request form and the request list
            var switchRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0)
            };

            var visitReqSwitchLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 150
            };
            VisitReq_switch = new Switch();
            Grid.SetRow(VisitReq_switch, 0);
            Grid.SetColumn(VisitReq_switch, 1);
            VisitReq_switch.Toggled += VisitReq_switch_Toggle;
            visitReqSwitchLayout.Children.Add(VisitReq_switch);
            var visitReqLabel = new Label
            {
                Text = "Visitor\nRequest",
                FontSize = labelSmall,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(visitReqLabel, 0);
            Grid.SetColumn(visitReqLabel, 0);
            visitReqSwitchLayout.Children.Add(visitReqLabel);
            switchRow.Children.Add(visitReqSwitchLayout);

            var viewReqSwitchLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 150
            };
            ViewReq_switch = new Switch();
            Grid.SetRow(ViewReq_switch, 0);
            Grid.SetColumn(ViewReq_switch, 1);
            ViewReq_switch.Toggled += ViewReq_switch_Toggle;
            viewReqSwitchLayout.Children.Add(ViewReq_switch);
            var viewReqLabel = new Label
            {
                Text = "Request\nStatus",
                FontSize = labelSmall,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(viewReqLabel, 0);
            Grid.SetColumn(viewReqLabel, 0);
            viewReqSwitchLayout.Children.Add(viewReqLabel);
            switchRow.Children.Add(viewReqSwitchLayout);
            root.Children.Add(switchRow);

            var waitLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0)
            };
            waitCycleVisitorReq = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 25,
                Color = Color.Red,
                IsRunning = true,
                IsVisible = false,
                Margin = new Thickness(0, 5, 0, 0)
            };
            waitLayout.Children.Add(waitCycleVisitorReq);
            root.Children.Add(waitLayout);

            // Request form
            VisitorReq_layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };

            var dateRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 0, 0),
                HeightRequest = 70
            };
            VRlblDate = new Label
            {
                Text = "Expected\nDate",
                TextColor = Color.Black,
                FontSize = labelSmall,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            dateRow.Children.Add(VRlblDate);
            VR_date = new DatePicker
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(DatePicker)),
                Format = "dd/MM/yyyy",
                Date = DateTime.Now,
                MinimumDate = DateTime.Now,
                Margin = new Thickness(5, 0, 0, 0)
            };
            dateRow.Children.Add(VR_date);
            VRlblTime = new Label
            {
                Text = "Arrival\nTime",
                TextColor = Color.Black,
                FontSize = labelSmall,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center
            };
            dateRow.Children.Add(VRlblTime);
            VR_time = new TimePicker
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Format = "HH:mm",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(TimePicker))
            };
            dateRow.Children.Add(VR_time);
            VisitorReq_layout.Children.Add(dateRow);

            var durationRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                HeightRequest = 70
            };
            durationRow.Children.Add(new Label
            {
                Text = "Duration\nof Visit",
                TextColor = Color.Black,
                FontSize = labelSmall,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                MinimumWidthRequest = 90
            });
            Edt_visitdays = new Entry
            {
                Placeholder = "in Days",
                Keyboard = Keyboard.Numeric,
                WidthRequest = 85,
                MinimumHeightRequest = 50,
                FontSize = entrySmall,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Edt_visitdays.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 3 });
            durationRow.Children.Add(Edt_visitdays);
            durationRow.Children.Add(new Label
            {
                Text = "Reason\nof Visit",
                TextColor = Color.Black,
                FontSize = labelSmall,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                MinimumWidthRequest = 90
            });
            Edt_Reasonvisit = new Entry
            {
                Placeholder = "Enter Reason",
                WidthRequest = 150,
                MinimumHeightRequest = 50,
                FontSize = entrySmall,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0),
                MaxLength = 100
            };
            durationRow.Children.Add(Edt_Reasonvisit);
            VisitorReq_layout.Children.Add(durationRow);

            var nameRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 5, 0, 0),
                HeightRequest = 70
            };
            nameRow.Children.Add(new Label
            {
                Text = "Visitor Name",
                TextColor = Color.Black,
                FontSize = labelSmall,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            Edt_visitname = new Entry
            {
                Placeholder = "Visitor's Name",
                WidthRequest = 180,
                MinimumHeightRequest = 50,
                FontSize = entrySmall,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0),
                MaxLength = 100
            };
            nameRow.Children.Add(Edt_visitname);
            VisitorReq_layout.Children.Add(nameRow);

            var mobileRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 5, 0, 0),
                HeightRequest = 70
            };
            mobileRow.Children.Add(new Label
            {
                Text = "Visitor Mobile No.",
                TextColor = Color.Black,
                FontSize = labelSmall,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            Edt_visitmob = new Entry
            {
                Placeholder = "Enter Mobile No.",
                Keyboard = Keyboard.Numeric,
                WidthRequest = 180,
                MinimumHeightRequest = 50,
                FontSize = entrySmall,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Edt_visitmob.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 10 });
            mobileRow.Children.Add(Edt_visitmob);
            VisitorReq_layout.Children.Add(mobileRow);

            var ageRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                HeightRequest = 50
            };
            ageRow.Children.Add(new Label
            {
                Text = "Age",
                TextColor = Color.Black,
                FontSize = labelSmall,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            Edt_age = new Entry
            {
                Keyboard = Keyboard.Numeric,
                Placeholder = "Years",
                WidthRequest = 80,
                MinimumHeightRequest = 50,
                FontSize = entrySmall,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Edt_age.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 3 });
            ageRow.Children.Add(Edt_age);
            ageRow.Children.Add(new Label
            {
                Text = "Gender",
                TextColor = Color.Black,
                FontSize = labelSmall,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            Pick_genderVIR = new Picker
            {
                Title = "Select Gender",
                HorizontalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 130,
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = pickerSmall,
                ItemsSource = new string[] { "Male", "Female" }
            };
            ageRow.Children.Add(Pick_genderVIR);
            VisitorReq_layout.Children.Add(ageRow);

            var relationRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                HeightRequest = 70
            };
            relationRow.Children.Add(new Label
            {
                Text = "Relation",
                TextColor = Color.Black,
                FontSize = labelSmall,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                MinimumWidthRequest = 90
            });
            Pick_relationVIR = new Picker
            {
                Title = "Select Relation",
                HorizontalOptions = LayoutOptions.Center,
                MinimumWidthRequest = 120,
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = pickerSmall,
                ItemsSource = new string[] { "Family", "Friends", "Services", "Others" }
            };
            relationRow.Children.Add(Pick_relationVIR);
            relationRow.Children.Add(new Label
            {
                Text = "Vehicle\nNo",
                TextColor = Color.Black,
                FontSize = labelSmall,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                MinimumWidthRequest = 90
            });
            Edt_vehicleNo = new Entry
            {
                WidthRequest = 170,
                Placeholder = "E.g GJ06HH1111",
                MinimumHeightRequest = 50,
                FontSize = entrySmall,
                Margin = new Thickness(5, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Edt_vehicleNo.Behaviors.Add(new EntryLengthValidatorBehavior { MaxLength = 10 });
            relationRow.Children.Add(Edt_vehicleNo);
            VisitorReq_layout.Children.Add(relationRow);

            var buttonRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 0, 0)
            };
            ButtunVRAddReq = new Button
            {
                Text = "Add Request",
                BackgroundColor = buttonColor,
                TextColor = Color.White,
                MinimumHeightRequest = 60,
                MinimumWidthRequest = 120
            };
            ButtunVRAddReq.Clicked += OnVRAddReqButtonClick;
            buttonRow.Children.Add(ButtunVRAddReq);
            ButtunVRClear = new Button
            {
                Text = "Clear",
                BackgroundColor = buttonColor,
                TextColor = Color.White,
                MinimumHeightRequest = 60,
                MinimumWidthRequest = 120
            };
            ButtunVRClear.Clicked += OnVRClearButtonClick;
            buttonRow.Children.Add(ButtunVRClear);
            ButtunVRShowReq = new Button
            {
                Text = "Show Request",
                BackgroundColor = buttonColor,
                TextColor = Color.White,
                MinimumHeightRequest = 60,
                MinimumWidthRequest = 120
            };
            ButtunVRShowReq.Clicked += OnVRShowReqButtonClick;
            buttonRow.Children.Add(ButtunVRShowReq);
            VisitorReq_layout.Children.Add(buttonRow);
            root.Children.Add(VisitorReq_layout);

            // Request list
            VisitorViewReq_layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                Margin = new Thickness(0, 20, 0, 0)
            };
            var listLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            VisitorviewReqlistView = new ListView
            {
                IsGroupingEnabled = false,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.Default
            };
            VisitorviewReqlistView.SetBinding(ListView.ItemsSourceProperty, new Binding("."));
            var itemTemplateLoader = new ItemTemplateLoader { root = this };
            VisitorviewReqlistView.ItemTemplate = new DataTemplate(itemTemplateLoader.LoadDataTemplate);
            listLayout.Children.Add(VisitorviewReqlistView);
            VisitorViewReq_layout.Children.Add(listLayout);
            root.Children.Add(VisitorViewReq_layout);

            Content = root;
        }
    }
}
