/*
 * Builds, in code, the row shown for each visitor request: a cell holding a scrollable horizontal
 * strip of captioned columns, each a bold caption over a value label bound to one visitor
 * property, followed by a delete image. LoadDataTemplate assembles the strip from CreateColumn and
 * CreateCaption, and every named element passes through Register, which records it in a name scope
 * attached to the cell. The root field must be assigned before LoadDataTemplate runs, because the
 * delete tap handler is read from it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace TOWNSHIP_APP.ContentPages
{
    public partial class VisitorRequest : ContentPage
    {
        private sealed partial class ItemTemplateLoader
        {
            /// <summary>
            /// The page whose delete handler every row's image calls.
            /// </summary>
            internal VisitorRequest root;

            /// <summary>
            /// Each call creates a new cell, elements and name scope, so the same names are
            /// registered once per row and never collide within one scope.
            /// </summary>
            internal object LoadDataTemplate()
            {
                ViewCell cell = new ViewCell();
                NameScope scope = new NameScope();
                // Attaching the scope to the cell makes the names registered below resolve inside
                // this row only.
                NameScope.SetNameScope(cell, scope);

                StackLayout columns = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(10d)
                };

                // Each width is given to both the caption and the value label so they line up in
                // one column; the nine data columns request 70+90+140+120×5+100 = 1000 units in
                // total.
                columns.Children.Add(CreateColumn(scope, "lbl_GrpVR", "Group ", "Edt_GrpVR", "Visitor_Group", 70d, false));
                columns.Children.Add(CreateColumn(scope, "lbl_DrtionVR", "Duration ", "Edt_DrtionVR", "Visitor_Duration", 90d, false));
                columns.Children.Add(CreateColumn(scope, "lbl_nameVR", "Name ", "Edt_nameVR", "Visitor_Name", 140d, false));
                columns.Children.Add(CreateColumn(scope, "lbl_MNoVR", "MobileNo ", "Edt_MNoVR", "Visitor_MobileNo", 120d, false));
                columns.Children.Add(CreateColumn(scope, "lbl_VNoVR", "VehicleNo ", "Edt_VNoVR", "Visitor_VehicleNo", 120d, false));
                // Only the Expected Date value passes true, which sets it to the platform's small
                // named font size.
                columns.Children.Add(CreateColumn(scope, "lbl_EDateVR", "Expected \nDate ", "Edt_EDateVR", "Visitor_ExpectedDate", 120d, true));
                columns.Children.Add(CreateColumn(scope, "lbl_RDateVR", "Requested \nDate ", "Edt_RDateVR", "Visitor_RequestedDate", 120d, false));
                columns.Children.Add(CreateColumn(scope, "lbl_StatusVR", "Status ", "Edt_StatusVR", "Visitor_Status", 120d, false));
                columns.Children.Add(CreateColumn(scope, "lbl_RDelVR", "Request \nDelete ", "Edt_RdelVR", "Visitor_RequestDelete", 100d, false));

                StackLayout deleteColumn = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                deleteColumn.Children.Add(CreateCaption(scope, "lbl_Delete", "Delete", 100d));

                // The delete image is named and given a StyleId like the labels, but it has no
                // binding.
                Image deleteImage = Register(scope, "DelRequest_", new Image
                {
                    Source = ImageSource.FromFile("delete.png"),
                    WidthRequest = 30d,
                    HeightRequest = 30d,
                    Margin = new Thickness(0d, 15d, 0d, 0d)
                });
                TapGestureRecognizer deleteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The handler is taken from root when the row is built, so a null root makes this
                // line throw.
                deleteTap.Tapped += root.OnDelRequest_Tapped;
                deleteImage.GestureRecognizers.Add(deleteTap);
                deleteColumn.Children.Add(deleteImage);
                columns.Children.Add(deleteColumn);

                // Scrolling in both directions lets the roughly 1100-unit-wide row, 1000 for data
                // plus 100 for the delete caption, move sideways inside the cell.
                ScrollView scroll = new ScrollView
                {
                    Orientation = ScrollOrientation.Both,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = columns
                };

                cell.View = scroll;
                return cell;
            }

            private static StackLayout CreateColumn(INameScope scope, string captionName, string captionText, string valueName, string bindingPath, double width, bool smallValue)
            {
                StackLayout column = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                column.Children.Add(CreateCaption(scope, captionName, captionText, width));

                Label value = Register(scope, valueName, new Label
                {
                    WidthRequest = width,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                });
                // The path is resolved against the cell's binding context, which is the list item
                // for that row.
                value.SetBinding(Label.TextProperty, bindingPath);
                if (smallValue)
                {
                    value.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                }
                column.Children.Add(value);

                return column;
            }

            private static Label CreateCaption(INameScope scope, string name, string text, double width)
            {
                return Register(scope, name, new Label
                {
                    Text = text,
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = width,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                });
            }

            /// <summary>
            /// Registers the element under its name, copies the name into StyleId only when none is
            /// set, and returns the element so callers can create and register it in one
            /// expression.
            /// </summary>
            private static T Register<T>(INameScope scope, string name, T element) where T : Element
            {
                scope.RegisterName(name, element);
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
                return element;
            }
        }

    }
}
