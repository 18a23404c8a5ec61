/*
 * Builds the row layout for a list of visitor requests as a data template, where each cell is one
 * horizontally scrollable row of ten columns. Nine columns stack a bold fixed header over a label
 * bound to one Visitor_ property of the row's item. The last column holds a delete icon whose tap
 * goes to the page's OnDelRequest_Tapped handler. The headers are repeated inside every row rather
 * than shown once above the list.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using System.Net.Http.Headers;
using Rg.Plugins.Popup.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Contracts;
using PCLStorage;

namespace TOWNSHIP_APP.ContentPages
{
    public partial class VisitorRequestMob : ContentPage
    {

        /// <summary>
        /// Returns a template rather than a finished view, so the view tree is built once per cell.
        /// Each cell's labels take their values from that cell's BindingContext, which is the item
        /// it displays.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            // The factory lambda runs each time a cell is created, so every control is new for
            // that cell. Hoisting a control out of the lambda would try to give one view several
            // parents, which Xamarin.Forms does not allow.
            return new DataTemplate(() =>
            {
                // The column widths add up to 1,100 units, plus 20 of padding and the stack's
                // spacing, which is wider than most phone screens. Each cell has its own
                // ScrollView, so each row scrolls separately and the rows do not stay aligned
                // while scrolling.
                ScrollView content1 = new ScrollView()
                {
                  Orientation = ScrollOrientation.Both,
                  VerticalOptions = LayoutOptions.FillAndExpand,
                  HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // The order of the Children.Add calls below sets the left-to-right column order,
                // so moving a block moves that column.
                StackLayout stackLay = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10)
                };


                // Each column gives its header and its value the same WidthRequest and centred
                // alignment, so the value sits under its header. Because the widths are fixed, the
                // columns also line up from row to row when the rows are not scrolled.
                StackLayout TitleMember_stack = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand,
            };
                    Label grp_lbl = new Label { Text = "Group ", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, XAlign = TextAlignment.Center, YAlign = TextAlignment.Center, WidthRequest = 70 };
                    TitleMember_stack.Children.Add(grp_lbl);

                    Label grp_edt = new Label { XAlign = TextAlignment.Center, YAlign = TextAlignment.Center, WidthRequest = 70 };
                    // The binding path must match the item's property name exactly. A misspelled
                    // path does not throw; it only leaves the label blank.
                    grp_edt.SetBinding(Label.TextProperty, "Visitor_Group");
                    // StyleId does not change how the element looks or where it sits; it only tags
                    // it. Code that finds these elements by these strings depends on the exact
                    // spelling, including the mixed case used further down.
                    grp_lbl.StyleId = "lbl_GrpVR"; grp_edt.StyleId = "Edt_GrpVR";

                    TitleMember_stack.Children.Add(grp_edt);

                    stackLay.Children.Add(TitleMember_stack);


                StackLayout MemberShip_stack = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand };
                // This column is 90 units wide, against 70 for the first column and 120 for most
                // of the others. Changing a width here must be matched on the value label to keep
                // it aligned.
                Label Member_lbl = new Label { Text = "Duration ", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, WidthRequest = 90,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center};
                MemberShip_stack.Children.Add(Member_lbl);

                Label Member_edt = new Label { WidthRequest = 90,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                Member_edt.SetBinding(Label.TextProperty, "Visitor_Duration");
                Member_lbl.StyleId = "lbl_DrtionVR"; Member_edt.StyleId = "Edt_DrtionVR";
                MemberShip_stack.Children.Add(Member_edt);

                stackLay.Children.Add(MemberShip_stack);

                StackLayout TitleNo_stack = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand };
                Label TitleNo_lbl = new Label { Text = "Name ", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, WidthRequest = 140,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                TitleNo_stack.Children.Add(TitleNo_lbl);

                Label TitleNo_edt = new Label { WidthRequest = 140, XAlign = TextAlignment.Center, YAlign = TextAlignment.Center };
                // The name column is the widest at 140, so longer values wrap or are cut within
                // that width instead of widening the column.
                TitleNo_edt.SetBinding(Label.TextProperty, "Visitor_Name");
                TitleNo_lbl.StyleId = "lbl_nameVR"; TitleNo_edt.StyleId = "Edt_nameVR";

                TitleNo_stack.Children.Add(TitleNo_edt);

                stackLay.Children.Add(TitleNo_stack); 

                StackLayout AccGrp_stack = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand };
                Label AccGrp_lbl = new Label { Text = "MobileNo ", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, WidthRequest = 120,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                AccGrp_stack.Children.Add(AccGrp_lbl);

                Label AccGrp_edt = new Label { WidthRequest = 120, XAlign = TextAlignment.Center, YAlign = TextAlignment.Center };
                AccGrp_edt.SetBinding(Label.TextProperty, "Visitor_MobileNo");
                AccGrp_lbl.StyleId = "lbl_MNoVR"; AccGrp_edt.StyleId = "Edt_MNoVR";

                AccGrp_stack.Children.Add(AccGrp_edt);
                stackLay.Children.Add(AccGrp_stack);

                StackLayout memReg_refStack = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand };
                Label memReg_refNo_lbl = new Label { Text = "VehicleNo ", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, WidthRequest = 120,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                memReg_refStack.Children.Add(memReg_refNo_lbl);

                Label memReg_refNo_edt = new Label { WidthRequest = 120,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                memReg_refNo_edt.SetBinding(Label.TextProperty, "Visitor_VehicleNo");
                memReg_refNo_lbl.StyleId = "lbl_VNoVR"; memReg_refNo_edt.StyleId = "Edt_VNoVR";

                memReg_refStack.Children.Add(memReg_refNo_edt);
                stackLay.Children.Add(memReg_refStack);

                StackLayout AppDate_stack = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand };
                // The embedded newline splits this header over two lines, which makes its header
                // taller than single-line headers such as Duration.
                Label AppDate_lbl = new Label { Text = "Expected \nDate ", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, WidthRequest = 120,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                AppDate_stack.Children.Add(AppDate_lbl);

                // Only this value label is set to the platform's Small named size; every other
                // label uses the default size.
                Label AppDate_edt = new Label { WidthRequest = 120,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center,FontSize=Device.GetNamedSize(NamedSize.Small,typeof(Label)) };
                AppDate_edt.SetBinding(Label.TextProperty, "Visitor_ExpectedDate");
                AppDate_lbl.StyleId = "lbl_EDateVR"; AppDate_edt.StyleId = "Edt_EDateVR";
                AppDate_stack.Children.Add(AppDate_edt);
                stackLay.Children.Add(AppDate_stack);

                StackLayout clubMem_stack = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand };
                Label clubMem_lbl = new Label { Text = "Requested \nDate ", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, WidthRequest = 120,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                clubMem_stack.Children.Add(clubMem_lbl);

                Label clubMem_edt = new Label { WidthRequest = 120,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                // Bound as plain text like every other value, so the label shows whatever string
                // conversion the property produces, with no date format applied here.
                clubMem_edt.SetBinding(Label.TextProperty, "Visitor_RequestedDate");
                clubMem_lbl.StyleId = "lbl_RDateVR"; clubMem_edt.StyleId = "Edt_RDateVR";
                clubMem_stack.Children.Add(clubMem_edt);
                stackLay.Children.Add(clubMem_stack);

                StackLayout Levystack = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand };
                Label Levylbl = new Label { Text = "Status ", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, WidthRequest = 120,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                Levystack.Children.Add(Levylbl);

                Label Levyedt = new Label { WidthRequest = 120,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                Levyedt.SetBinding(Label.TextProperty, "Visitor_Status");
                Levylbl.StyleId = "lbl_StatusVR"; Levyedt.StyleId = "Edt_StatusVR";
                Levystack.Children.Add(Levyedt);
                stackLay.Children.Add(Levystack);

                StackLayout memThirdthstack = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand };
                Label memThirdth_lbl = new Label { Text = "Request \nDelete ", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, WidthRequest = 100,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                memThirdthstack.Children.Add(memThirdth_lbl);

                Label memThirdth_edt = new Label { WidthRequest = 100,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                // This shows the request-delete value as text; the delete action itself is the
                // next column.
                memThirdth_edt.SetBinding(Label.TextProperty, "Visitor_RequestDelete");
                memThirdth_lbl.StyleId = "lbl_RDelVR"; memThirdth_edt.StyleId = "Edt_RdelVR";
                memThirdthstack.Children.Add(memThirdth_edt);
                stackLay.Children.Add(memThirdthstack);

                StackLayout memfourthStack = new StackLayout { Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.CenterAndExpand };
                // This header has a StyleId but no value label beneath it, because the icon takes
                // that place.
                Label memfourth_lbl = new Label { Text = "Delete", TextColor = Color.Black, FontAttributes = FontAttributes.Bold, WidthRequest = 100,XAlign=TextAlignment.Center,YAlign=TextAlignment.Center };
                memfourth_lbl.StyleId = "lbl_Delete";
                memfourthStack.Children.Add(memfourth_lbl);
                // The 30 by 30 icon has a 15-unit top margin, which lowers it under the header so
                // it sits roughly level with the value labels of the other columns.
                Image DelImg = new Image {StyleId="DelRequest_",Source = ImageSource.FromFile("delete.png"), WidthRequest = 30, HeightRequest = 30,Margin=new Thickness(0,15,0,0) };
                // A new recognizer is made per cell, and every one of them calls the same page
                // method. The Tapped event passes the tapped Image as sender, so the handler can
                // reach the row's item through that image's BindingContext.
                var delPic_Tap = new TapGestureRecognizer();
                delPic_Tap.Tapped += OnDelRequest_Tapped;
                // One tap is already the recognizer's default; setting it only states that intent.
                delPic_Tap.NumberOfTapsRequired = 1;
                DelImg.GestureRecognizers.Add(delPic_Tap);
                memfourthStack.Children.Add(DelImg);
                stackLay.Children.Add(memfourthStack);
                // The ScrollView gets the whole row as its single child, so the row is what
                // scrolls.
                content1.Content = stackLay;
                // The ViewCell is what the list places in each row; a new one is returned on every
                // call of the factory.
                return new ViewCell
                {
                    View = content1
                };
            });
        }
    }
}
