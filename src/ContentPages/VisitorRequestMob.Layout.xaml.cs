/*
 * Builds the visitor request page in code: two top switches, a hidden spinner, a hidden request
 * form with three buttons, and a hidden status list. The Toggled and Clicked handlers wired here
 * decide which panel shows.
 */
using System;
using Xamarin.Forms;

namespace TOWNSHIP_APP.ContentPages
{
    public partial class VisitorRequestMob : ContentPage
    {
        private Switch VisitReq_switch;
        private Switch ViewReq_switch;
        /// <summary>
        /// Runs from creation, so showing or hiding it only takes IsVisible.
        /// </summary>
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
        /// Must run before any handler uses these fields, since it creates them. The list's
        /// ItemsSource binds to ".", so the page's BindingContext itself is the collection shown.
        /// </summary>
        private void InitializeComponent()
        {
            VisitReq_switch = new Switch();
            ViewReq_switch = new Switch();
            waitCycleVisitorReq = new ActivityIndicator();
            VisitorReq_layout = new StackLayout();
            VRlblDate = new Label();
            VR_date = new DatePicker();
            VRlblTime = new Label();
            VR_time = new TimePicker();
            Edt_visitdays = new Entry();
            Edt_Reasonvisit = new Entry();
            Edt_visitname = new Entry();
            Edt_visitmob = new Entry();
            Edt_age = new Entry();
            Pick_genderVIR = new Picker();
            Pick_relationVIR = new Picker();
            Edt_vehicleNo = new Entry();
            ButtunVRAddReq = new Button();
            ButtunVRClear = new Button();
            ButtunVRShowReq = new Button();
            VisitorViewReq_layout = new StackLayout();
            VisitorviewReqlistView = new ListView();

            var topLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(5)
            };

            var innertoplayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(30, 5, 0, 0)
            };

            var visitreq_layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 150
            };
            Grid.SetRow(VisitReq_switch, 0);
            Grid.SetColumn(VisitReq_switch, 1);
            VisitReq_switch.Toggled += VisitReq_switch_Toggle;
            visitreq_layout.Children.Add(VisitReq_switch);
            var visitReqLabel = new Label { Text = "Visitor\nRequest" };
            Grid.SetRow(visitReqLabel, 0);
            Grid.SetColumn(visitReqLabel, 0);
            visitReqLabel.FontSize = Device.GetNamedSize(NamedSize.Small, visitReqLabel);
            visitReqLabel.FontAttributes = FontAttributes.Bold;
            visitReqLabel.HorizontalTextAlignment = TextAlignment.Center;
            visitReqLabel.VerticalTextAlignment = TextAlignment.Center;
            visitreq_layout.Children.Add(visitReqLabel);
            innertoplayout.Children.Add(visitreq_layout);

            var viewreq_layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 150
            };
            Grid.SetRow(ViewReq_switch, 0);
            Grid.SetColumn(ViewReq_switch, 1);
            ViewReq_switch.Toggled += ViewReq_switch_Toggle;
            viewreq_layout.Children.Add(ViewReq_switch);
            var viewReqLabel = new Label { Text = "Request\nStatus" };
            Grid.SetRow(viewReqLabel, 0);
            Grid.SetColumn(viewReqLabel, 0);
            viewReqLabel.FontSize = Device.GetNamedSize(NamedSize.Small, viewReqLabel);
            viewReqLabel.FontAttributes = FontAttributes.Bold;
            viewReqLabel.HorizontalTextAlignment = TextAlignment.Center;
            viewReqLabel.VerticalTextAlignment = TextAlignment.Center;
            viewreq_layout.Children.Add(viewReqLabel);
            innertoplayout.Children.Add(viewreq_layout);
            topLayout.Children.Add(innertoplayout);

            var CV_toplayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0)
            };
            waitCycleVisitorReq.HorizontalOptions = LayoutOptions.Center;
            waitCycleVisitorReq.WidthRequest = 25;
            waitCycleVisitorReq.Color = Color.Red;
            waitCycleVisitorReq.IsRunning = true;
            waitCycleVisitorReq.IsVisible = false;
            waitCycleVisitorReq.Margin = new Thickness(0, 5, 0, 0);
            CV_toplayout.Children.Add(waitCycleVisitorReq);
            topLayout.Children.Add(CV_toplayout);

            VisitorReq_layout.Orientation = StackOrientation.Vertical;
            VisitorReq_layout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            VisitorReq_layout.VerticalOptions = LayoutOptions.FillAndExpand;
            VisitorReq_layout.IsVisible = false;

            var visitDetailDateDays = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 10, 0, 0),
                HeightRequest = 70
            };
            VRlblDate.Text = "Expected\nDate";
            VRlblDate.TextColor = Color.Black;
            VRlblDate.FontSize = Device.GetNamedSize(NamedSize.Small, VRlblDate);
            VRlblDate.FontAttributes = FontAttributes.Bold;
            VRlblDate.HorizontalTextAlignment = TextAlignment.Center;
            visitDetailDateDays.Children.Add(VRlblDate);
            VR_date.VerticalOptions = LayoutOptions.CenterAndExpand;
            VR_date.FontSize = Device.GetNamedSize(NamedSize.Small, VR_date);
            VR_date.Date = DateTime.Now;
            VR_date.MinimumDate = DateTime.Now;
            VR_date.Margin = new Thickness(5, 0, 0, 0);
            VR_date.Format = "dd/MM/yyyy";
            visitDetailDateDays.Children.Add(VR_date);
            VRlblTime.Text = "Arrival\nTime";
            VRlblTime.TextColor = Color.Black;
            VRlblTime.FontSize = Device.GetNamedSize(NamedSize.Small, VRlblTime);
            VRlblTime.FontAttributes = FontAttributes.Bold;
            VRlblTime.HorizontalTextAlignment = TextAlignment.Center;
            visitDetailDateDays.Children.Add(VRlblTime);
            VR_time.VerticalOptions = LayoutOptions.CenterAndExpand;
            VR_time.Format = "HH:mm";
            VR_time.FontSize = Device.GetNamedSize(NamedSize.Small, VR_time);
            visitDetailDateDays.Children.Add(VR_time);
            VisitorReq_layout.Children.Add(visitDetailDateDays);

            var reasonlayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                HeightRequest = 70
            };
            var lbl_Vreq_day = new Label
            {
                Text = "Duration\nof Visit",
                TextColor = Color.Black
            };
            lbl_Vreq_day.FontSize = Device.GetNamedSize(NamedSize.Small, lbl_Vreq_day);
            lbl_Vreq_day.FontAttributes = FontAttributes.Bold;
            lbl_Vreq_day.HorizontalTextAlignment = TextAlignment.Center;
            lbl_Vreq_day.VerticalTextAlignment = TextAlignment.Center;
            lbl_Vreq_day.MinimumWidthRequest = 90;
            reasonlayout.Children.Add(lbl_Vreq_day);
            Edt_visitdays.Placeholder = "in Days";
            Edt_visitdays.Keyboard = Keyboard.Numeric;
            Edt_visitdays.WidthRequest = 85;
            Edt_visitdays.MinimumHeightRequest = 50;
            Edt_visitdays.FontSize = Device.GetNamedSize(NamedSize.Small, Edt_visitdays);
            Edt_visitdays.HorizontalTextAlignment = TextAlignment.Center;
            Edt_visitdays.Margin = new Thickness(5, 0, 0, 0);
            var enteryLenValidator5 = new EntryLengthValidatorBehavior();
            enteryLenValidator5.MaxLength = 3;
            Edt_visitdays.Behaviors.Add(enteryLenValidator5);
            reasonlayout.Children.Add(Edt_visitdays);
            var lbl_Vreq_reas = new Label
            {
                Text = "Reason\nof Visit",
                TextColor = Color.Black
            };
            lbl_Vreq_reas.FontSize = Device.GetNamedSize(NamedSize.Small, lbl_Vreq_reas);
            lbl_Vreq_reas.FontAttributes = FontAttributes.Bold;
            lbl_Vreq_reas.Margin = new Thickness(10, 0, 0, 0);
            lbl_Vreq_reas.HorizontalTextAlignment = TextAlignment.Center;
            lbl_Vreq_reas.VerticalTextAlignment = TextAlignment.Center;
            lbl_Vreq_reas.MinimumWidthRequest = 90;
            reasonlayout.Children.Add(lbl_Vreq_reas);
            Edt_Reasonvisit.Placeholder = "Enter reason";
            Edt_Reasonvisit.WidthRequest = 100;
            Edt_Reasonvisit.MinimumHeightRequest = 50;
            Edt_Reasonvisit.FontSize = Device.GetNamedSize(NamedSize.Small, Edt_Reasonvisit);
            Edt_Reasonvisit.HorizontalOptions = LayoutOptions.CenterAndExpand;
            Edt_Reasonvisit.Margin = new Thickness(5, 0, 0, 0);
            Edt_Reasonvisit.MaxLength = 100;
            reasonlayout.Children.Add(Edt_Reasonvisit);
            VisitorReq_layout.Children.Add(reasonlayout);

            var row0 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 5, 0, 0),
                HeightRequest = 70
            };
            var lbl_Vreq_vname = new Label
            {
                Text = "Visitor Name",
                TextColor = Color.Black
            };
            lbl_Vreq_vname.FontSize = Device.GetNamedSize(NamedSize.Small, lbl_Vreq_vname);
            lbl_Vreq_vname.FontAttributes = FontAttributes.Bold;
            lbl_Vreq_vname.HorizontalTextAlignment = TextAlignment.Center;
            lbl_Vreq_vname.VerticalTextAlignment = TextAlignment.Center;
            row0.Children.Add(lbl_Vreq_vname);
            Edt_visitname.Placeholder = "Visitor's Name";
            Edt_visitname.WidthRequest = 180;
            Edt_visitname.MinimumHeightRequest = 50;
            Edt_visitname.FontSize = Device.GetNamedSize(NamedSize.Small, Edt_visitname);
            Edt_visitname.HorizontalTextAlignment = TextAlignment.Center;
            Edt_visitname.Margin = new Thickness(5, 0, 0, 0);
            Edt_visitname.MaxLength = 100;
            row0.Children.Add(Edt_visitname);
            VisitorReq_layout.Children.Add(row0);

            var row2 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 5, 0, 0),
                HeightRequest = 70
            };
            var lbl_Vreq_mob = new Label
            {
                Text = "Visitor Mobile No.",
                TextColor = Color.Black
            };
            lbl_Vreq_mob.FontSize = Device.GetNamedSize(NamedSize.Small, lbl_Vreq_mob);
            lbl_Vreq_mob.FontAttributes = FontAttributes.Bold;
            lbl_Vreq_mob.HorizontalTextAlignment = TextAlignment.Center;
            lbl_Vreq_mob.VerticalTextAlignment = TextAlignment.Center;
            row2.Children.Add(lbl_Vreq_mob);
            Edt_visitmob.Placeholder = "Enter Mobile No.";
            Edt_visitmob.Keyboard = Keyboard.Numeric;
            Edt_visitmob.WidthRequest = 180;
            Edt_visitmob.MinimumHeightRequest = 50;
            Edt_visitmob.FontSize = Device.GetNamedSize(NamedSize.Small, Edt_visitmob);
            Edt_visitmob.HorizontalTextAlignment = TextAlignment.Center;
            Edt_visitmob.Margin = new Thickness(5, 0, 0, 0);
            var enteryLenValidator = new EntryLengthValidatorBehavior();
            enteryLenValidator.MaxLength = 10;
            Edt_visitmob.Behaviors.Add(enteryLenValidator);
            row2.Children.Add(Edt_visitmob);
            VisitorReq_layout.Children.Add(row2);

            var row3 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                HeightRequest = 50
            };
            var lbl_Vreq_age = new Label
            {
                Text = "Age",
                TextColor = Color.Black
            };
            lbl_Vreq_age.FontSize = Device.GetNamedSize(NamedSize.Small, lbl_Vreq_age);
            lbl_Vreq_age.FontAttributes = FontAttributes.Bold;
            lbl_Vreq_age.HorizontalTextAlignment = TextAlignment.Center;
            lbl_Vreq_age.VerticalTextAlignment = TextAlignment.Center;
            row3.Children.Add(lbl_Vreq_age);
            Edt_age.Keyboard = Keyboard.Numeric;
            Edt_age.Placeholder = "Years";
            Edt_age.WidthRequest = 80;
            Edt_age.MinimumHeightRequest = 50;
            Edt_age.FontSize = Device.GetNamedSize(NamedSize.Small, Edt_age);
            Edt_age.HorizontalTextAlignment = TextAlignment.Center;
            Edt_age.Margin = new Thickness(5, 0, 0, 0);
            var enteryLenValidator2 = new EntryLengthValidatorBehavior();
            enteryLenValidator2.MaxLength = 3;
            Edt_age.Behaviors.Add(enteryLenValidator2);
            row3.Children.Add(Edt_age);
            var lbl_Vreq_gender = new Label
            {
                Text = "Gender",
                TextColor = Color.Black
            };
            lbl_Vreq_gender.FontSize = Device.GetNamedSize(NamedSize.Small, lbl_Vreq_gender);
            lbl_Vreq_gender.FontAttributes = FontAttributes.Bold;
            lbl_Vreq_gender.Margin = new Thickness(10, 0, 0, 0);
            lbl_Vreq_gender.HorizontalTextAlignment = TextAlignment.Center;
            lbl_Vreq_gender.VerticalTextAlignment = TextAlignment.Center;
            row3.Children.Add(lbl_Vreq_gender);
            Pick_genderVIR.Title = "Select Gender";
            Pick_genderVIR.HorizontalOptions = LayoutOptions.Center;
            Pick_genderVIR.MinimumWidthRequest = 130;
            Pick_genderVIR.Margin = new Thickness(5, 0, 0, 0);
            Pick_genderVIR.FontSize = Device.GetNamedSize(NamedSize.Small, Pick_genderVIR);
            Pick_genderVIR.ItemsSource = new string[] { "Male", "Female" };
            row3.Children.Add(Pick_genderVIR);
            VisitorReq_layout.Children.Add(row3);

            var row4 = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0),
                HeightRequest = 70
            };
            var lbl_Vreq_relation = new Label
            {
                Text = "Relation",
                TextColor = Color.Black
            };
            lbl_Vreq_relation.FontSize = Device.GetNamedSize(NamedSize.Small, lbl_Vreq_relation);
            lbl_Vreq_relation.FontAttributes = FontAttributes.Bold;
            lbl_Vreq_relation.HorizontalTextAlignment = TextAlignment.Center;
            lbl_Vreq_relation.VerticalTextAlignment = TextAlignment.Center;
            lbl_Vreq_relation.MinimumWidthRequest = 90;
            row4.Children.Add(lbl_Vreq_relation);
            Pick_relationVIR.Title = "Select Relation";
            Pick_relationVIR.HorizontalOptions = LayoutOptions.Center;
            Pick_relationVIR.MinimumWidthRequest = 120;
            Pick_relationVIR.Margin = new Thickness(5, 0, 0, 0);
            Pick_relationVIR.FontSize = Device.GetNamedSize(NamedSize.Small, Pick_relationVIR);
            Pick_relationVIR.ItemsSource = new string[] { "Family", "Friends", "Services", "Others" };
            row4.Children.Add(Pick_relationVIR);
            var lbl_Vreq_vehicleNo = new Label
            {
                Text = "Vehicle\nNo",
                TextColor = Color.Black
            };
            lbl_Vreq_vehicleNo.FontSize = Device.GetNamedSize(NamedSize.Small, lbl_Vreq_vehicleNo);
            lbl_Vreq_vehicleNo.FontAttributes = FontAttributes.Bold;
            lbl_Vreq_vehicleNo.Margin = new Thickness(5, 0, 0, 0);
            lbl_Vreq_vehicleNo.HorizontalTextAlignment = TextAlignment.Center;
            lbl_Vreq_vehicleNo.VerticalTextAlignment = TextAlignment.Center;
            lbl_Vreq_vehicleNo.MinimumWidthRequest = 90;
            row4.Children.Add(lbl_Vreq_vehicleNo);
            Edt_vehicleNo.WidthRequest = 120;
            Edt_vehicleNo.Placeholder = "E.g GJ06HH1111";
            Edt_vehicleNo.MinimumHeightRequest = 50;
            Edt_vehicleNo.FontSize = Device.GetNamedSize(NamedSize.Small, Edt_vehicleNo);
            Edt_vehicleNo.MinimumWidthRequest = 100;
            Edt_vehicleNo.Margin = new Thickness(5, 0, 0, 0);
            Edt_vehicleNo.HorizontalTextAlignment = TextAlignment.Center;
            var enteryLenValidator3 = new EntryLengthValidatorBehavior();
            enteryLenValidator3.MaxLength = 10;
            Edt_vehicleNo.Behaviors.Add(enteryLenValidator3);
            row4.Children.Add(Edt_vehicleNo);
            VisitorReq_layout.Children.Add(row4);

            var innerbottomlayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 5, 0, 0)
            };
            var buttonColor = Color.FromRgb(30, 149, 239);
            ButtunVRAddReq.Text = "Add Request";
            ButtunVRAddReq.Clicked += OnVRAddReqButtonClick;
            ButtunVRAddReq.BackgroundColor = buttonColor;
            ButtunVRAddReq.TextColor = Color.White;
            ButtunVRAddReq.MinimumHeightRequest = 30;
            ButtunVRAddReq.MinimumWidthRequest = 90;
            innerbottomlayout.Children.Add(ButtunVRAddReq);
            ButtunVRClear.Text = "Clear";
            ButtunVRClear.Clicked += OnVRClearButtonClick;
            ButtunVRClear.BackgroundColor = buttonColor;
            ButtunVRClear.TextColor = Color.White;
            ButtunVRClear.MinimumHeightRequest = 30;
            ButtunVRClear.MinimumWidthRequest = 90;
            innerbottomlayout.Children.Add(ButtunVRClear);
            ButtunVRShowReq.Text = "Show Request";
            ButtunVRShowReq.Clicked += OnVRShowReqButtonClick;
            ButtunVRShowReq.BackgroundColor = buttonColor;
            ButtunVRShowReq.TextColor = Color.White;
            ButtunVRShowReq.MinimumHeightRequest = 30;
            ButtunVRShowReq.MinimumWidthRequest = 90;
            innerbottomlayout.Children.Add(ButtunVRShowReq);
            VisitorReq_layout.Children.Add(innerbottomlayout);
            topLayout.Children.Add(VisitorReq_layout);

            VisitorViewReq_layout.Orientation = StackOrientation.Vertical;
            VisitorViewReq_layout.HorizontalOptions = LayoutOptions.CenterAndExpand;
            VisitorViewReq_layout.VerticalOptions = LayoutOptions.FillAndExpand;
            VisitorViewReq_layout.IsVisible = false;
            VisitorViewReq_layout.Margin = new Thickness(0, 20, 0, 0);
            var inLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            VisitorviewReqlistView.SetBinding(ListView.ItemsSourceProperty, new Binding("."));
            VisitorviewReqlistView.IsGroupingEnabled = false;
            VisitorviewReqlistView.HasUnevenRows = true;
            VisitorviewReqlistView.SeparatorVisibility = SeparatorVisibility.Default;
            VisitorviewReqlistView.ItemTemplate = LoadDataTemplate();
            inLayout.Children.Add(VisitorviewReqlistView);
            VisitorViewReq_layout.Children.Add(inLayout);
            topLayout.Children.Add(VisitorViewReq_layout);

            Content = topLayout;
        }
    }
}
