/*
 * Shows a modal tooltip popup whose content is chosen by a number. The constructor stores which
 * parts to show and then builds the layout. That step creates the header, the optional image, up
 * to two text labels and a Close button. Next, PopulateToolTips fills those same controls with the
 * text and image for the requested tooltip. Closing with the button raises
 * CloseToolTipEventHandler and then removes the popup. A tap on the background removes it without
 * raising the event.
 */
using System;
using evlabex._Helpers;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using evlabex.Animations;
using evlabex._CustomViewElements;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace evlabex._Scenes.Training
{
     public class SDPTrainingPopUpPage : PopupPage
     {
          /// <summary>
          /// Raised only from OnClose, which the Close button triggers. A background tap does not
          /// raise it.
          /// </summary>
          public EventHandler CloseToolTipEventHandler { get; set; }

          int toolTipNumber;
          int textFieldsNumber;
          bool hasImage;
          /// <summary>
          /// Set on the first close so later clicks or taps do nothing. It is never reset, because
          /// the popup is removed right after.
          /// </summary>
          bool busy = false;

          /// <summary>
          /// These initial instances are replaced in CreateUI. Only the replacements are placed in
          /// the layout.
          /// </summary>
          Label headerLabel = new Label();
          Label textField1 = new Label();
          Label textField2 = new Label();
          Image tipImage = new Image();

          public SDPTrainingPopUpPage(int ToolTipNumber, int TextFieldsNumber, bool HasImage)
          {
               Animation = new SDPUserAnimation();
               CloseWhenBackgroundIsClicked = true;

               toolTipNumber = ToolTipNumber;
               textFieldsNumber = TextFieldsNumber;
               hasImage = HasImage;

               Initialize();
          }

          /// <summary>
          /// PopulateToolTips has to run after CreateUI. Otherwise it would write to the initial
          /// controls, which CreateUI then discards, and the popup would appear empty.
          /// </summary>
          void Initialize()
          {
               CreateUI();
               PopulateToolTips();
          }

          void CreateUI()
          {
               StackLayout mainStack = new StackLayout()
               {
                    BackgroundColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(30),
               };

               Frame mainFrame = new Frame()
               {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(20),
                    CornerRadius = 5,
               };

               StackLayout bodyStack = new StackLayout()
               {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(10, 10),
                    Margin = new Thickness(10, 10),
                    Spacing = 20,
               };

               mainFrame.Content = bodyStack;

               mainStack.Children.Add(mainFrame);

               headerLabel = new Label()
               {
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = SDPLabel.Large(),
                    Padding = new Thickness(0,5)
               };

               bodyStack.Children.Add(headerLabel);

               tipImage = new Image()
               {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
               };

               // The image is always created so PopulateToolTips can set its Source, but it only
               // appears when hasImage is true.
               if (hasImage == true)
               {
                    bodyStack.Children.Add(tipImage);
               }


               textField1 = new Label()
               {
                    Text = "",
                    LineHeight = 1.2,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 18,
                    MaxLines = 7
               };

               // textFieldsNumber acts as a threshold. 0 or a negative value shows neither label,
               // 1 shows only the first, and 2 or more shows both. Text assigned to a label that
               // was not added stays invisible.
               if (textFieldsNumber >= 1)
               {
                    bodyStack.Children.Add(textField1);
               }

               textField2 = new Label()
               {
                    Text = "",
                    LineHeight = 1.2,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 18,
                    MaxLines = 5
               };

               if (textFieldsNumber >= 2)
               {
                    bodyStack.Children.Add(textField2);
               }

               Button closeButton = new Button()
               {
                    Text = "Close",
                    CornerRadius = 5,
                    BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 160,
                    HeightRequest = 40,
                    Padding = new Thickness(20, 5),
                    Margin = new Thickness(0, 5),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = SDPLabel.Normal(),
                    CharacterSpacing = 1.5,
                    TextColor = Color.White,
               };

               // The button gets both a tap recognizer and a Clicked handler, and both call
               // OnClose. The busy flag makes only the first call do any work.
               TapGestureRecognizer closeTapRecognizer = new TapGestureRecognizer();
               closeTapRecognizer.Tapped += (sender, e) =>
               {
                    OnClose(sender, e);
               };
               closeButton.GestureRecognizers.Add(closeTapRecognizer);

               closeButton.Clicked += (sender, e) =>
               {
                    OnClose(sender, e);
               };

               bodyStack.Children.Add(closeButton);

               Content = mainStack;
          }

          /// <summary>
          /// The sender is expected to be the close button, since both handlers in CreateUI are
          /// attached to it. Disabling it gives feedback while the subscribers run and the popup is
          /// removed.
          /// </summary>
          void OnClose(object sender, EventArgs e)
          {
               if (busy) return;
               busy = true;

               ((Button)sender).IsEnabled = false;

               // Subscribers run before the popup is removed, while it is still on the popup
               // stack.
               CloseToolTipEventHandler?.Invoke(this, e);

               Navigation.PopPopupAsync();
          }
          /// <summary>
          /// Returning true marks the background tap as handled. This path skips the busy check and
          /// does not raise CloseToolTipEventHandler.
          /// </summary>
          protected override bool OnBackgroundClicked()
          {
               Navigation.PopPopupAsync();
               return true;
          }

          /// <summary>
          /// Each case sets the header, usually an image and the first text line. Only cases 0, 4
          /// and 11 set a second line, so those need a textFieldsNumber of 2 or more to show it.
          /// Case 0 sets no image. Any number outside 0–15 falls to default and leaves the header
          /// unset and both text fields empty.
          /// </summary>
          void PopulateToolTips()
          {
               switch (toolTipNumber)
               {
                    default:
                         break;

                    case 0:
                         {
                              headerLabel.Text = "Welcome to TALMEMEX Driver!";
                              textField1.Text = "As you use this App for the first time, Tooltips will popup to point out helpful hints.";
                              textField2.Text = "You can turn Tooltips off by going to the Settings Page and toggling the 'Hide Tooltips' switch";
                         }
                         break;

                    case 1:
                         {
                              headerLabel.Text = "ROUTES";
                              tipImage.Source = "truck60.png";
                              textField1.Text = "Here you can see all the Routes, Stops, and Manifest Notes by Center";
                         }
                         break;

                    case 2:
                         {
                              headerLabel.Text = "ROUTES";
                              tipImage.Source = "FilterIcon60.png";
                              textField1.Text = "Tap the Filter Icon to search for a route(s) by the dispatch date, center, and a bill to / ship to";
                         }
                         break;

                    case 3:
                         {
                              headerLabel.Text = "ROUTES";
                              tipImage.Source = "searchBar400.png";
                              textField1.Text = "Tap in the search bar to search a specific route within the results";
                         }
                         break;

                    case 4:
                         {
                              headerLabel.Text = "ROUTES";
                              tipImage.Source = "bellOff60.png";
                              textField1.Text = "Tap Bell Icon to subscribe to route notification ";
                              textField2.Text = "(Ensure notifications are turned on in settings)";
                         }
                         break;

                    case 5:
                         {
                              headerLabel.Text = "ROUTES";
                              tipImage.Source = "Logo.png";
                              textField1.Text = "Click on the TALMEMEX Logo to return to the Routes Search Home Page";
                         }
                         break;

                    case 6:
                         {
                              headerLabel.Text = "LOCATIONS";
                              tipImage.Source = "pin60.png";
                              textField1.Text = "Tap in the search bar to search for a specific location/customer within the results";
                         }
                         break;

                    case 7:
                         {
                              headerLabel.Text = "LOCATIONS";
                              tipImage.Source = "filterIcon60.png";
                              textField1.Text = "Tap the Filter Icon to search for a location(s) by the center, a bill to ship to, store, concept, and address";
                         }
                         break;

                    case 8:
                         {
                              headerLabel.Text = "LOCATIONS";
                              tipImage.Source = "searchBar400.png";
                              textField1.Text = "Tap in the search bar to search for a specific location/customer within the results";
                         }
                         break;

                    case 9:
                         {
                              headerLabel.Text = "ADD/EDIT NOTES";
                              tipImage.Source = "pencil60.png";
                              textField1.Text = "You can see all the Distribution Center's files here";
                         }
                         break;

                    case 10:
                         {
                              headerLabel.Text = "ADD IMAGES";
                              tipImage.Source = "camera60.png";
                              textField1.Text = "Tap here to upload a picture using the Camera or from the photo gallery on your device";
                         }
                         break;

                    case 11:
                         {
                              headerLabel.Text = "DELETE IMAGES";
                              tipImage.Source = "trashcan60.png";
                              textField1.Text = "Click on the picture you want to delete. This will open a larger view or your image.";
                              textField2.Text = "Tap the Trash Can Icon to Delete a picture";
                         }
                         break;

                    case 12:
                         {
                              headerLabel.Text = "FILES";
                              tipImage.Source = "folder60.png";
                              textField1.Text = "You can see all the Distribution Center's files here";
                         }
                         break;

                    case 13:
                         {
                              headerLabel.Text = "SETTINGS";
                              tipImage.Source = "gear60.png";
                              textField1.Text = "Be it viewing roadside assistance numbers, updating your preferences, default center, logout, everything's here";
                         }
                         break;

                    case 14:
                         {
                              headerLabel.Text = "PREFERENCES";
                              tipImage.Source = "switch60.png";
                              textField1.Text = "Manage your preferences for specific notifications";
                         }
                         break;

                    case 15:
                         {
                              headerLabel.Text = "SETTINGS";
                              tipImage.Source = "caution60.png";
                              textField1.Text = "Tap here to view roadside assistance number by the center";
                         }
                         break;
               }
          }


     }

}
