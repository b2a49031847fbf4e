/*
 * Builds the whole scrolling body of a location details page in one pass. A pull-to-refresh layout
 * wraps a scroll view, which holds a client card (customer, delivery, driver, address and phone
 * rows) and four note sections: lot entry/parking, driver delivery suggestions, safety and other.
 * CreateBody reads page state that must already be set (_location,
 * _nextRouteStopToCurrentLocation, _nextRouteToCurrentLocation, _artifactList and _mainGrid) and
 * dereferences each one without a null check. It stores editors, labels, button stacks and image
 * stacks in page fields so that other members, including the tap handlers wired here, can reach
 * them. All four note sections are wired to the same camera, edit, save and cancel handlers. The
 * finished tree is placed in row 1 of _mainGrid.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using evlabex._CustomViewElements;
using evlabex._Logic;
using evlabex._Models;
using evlabex._Helpers;
using evlabex._Scenes.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using static evlabex._CustomViewElements.SDPLabel;
using Command = Xamarin.Forms.Command;
using Image = Xamarin.Forms.Image;
using Size = Xamarin.Forms.Size;
using Task = System.Threading.Tasks.Task;

namespace evlabex._Scenes.Locations
{
	public partial class SDPLocationDetailsPage : SDPContentPage
	{
		/// <summary>
		/// Creates every view of the body and wires its gestures. A second call would add another
		/// refresh view to the same _mainGrid cell and overwrite every section field with new
		/// instances.
		/// </summary>
		void CreateBody()
		{
			// Innermost scroller. Its Content is assigned only at the very end, once bodyHolder is
			// complete, so everything built in between stays detached until then.
			ScrollView holder = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey(),
				Margin = new Thickness(0),
				Padding = new Thickness(0)
			};

			// Kept in a field so RefreshView_PropertyChanged and other members can read and change
			// its IsRefreshing state.
			_refreshView = new PullToRefreshLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Content = holder,
				RefreshColor = SDPColorMaker.GetThemeDarkBlue(),
				IsPullToRefreshEnabled = true,
			};

			// The command loads nothing itself. It only raises IsRefreshing, and the
			// PropertyChanged subscription below is what observes that change.
			_refreshView.RefreshCommand = new Command(() =>
			{
				// A pull that arrives while IsRefreshing is already true is ignored, so a refresh
				// cycle is started only once until something clears the flag again.
				if (_refreshView.IsRefreshing) return;

				// Flipping this property is the whole effect of the command; the property change
				// then reaches the handler subscribed on the next line.
				_refreshView.IsRefreshing = true;
			});
			// Every property change on the refresh layout is forwarded here, not only
			// IsRefreshing, so any filtering by property name happens inside
			// RefreshView_PropertyChanged.
			_refreshView.PropertyChanged += (sender, e) => RefreshView_PropertyChanged(sender, e);

			// Single-column grid holding the client card rows. Worked spacing: on a 400-unit-wide
			// screen, 400 * 0.01 / 2 gives 2 units of row spacing and 2 units of bottom padding.
			SDPGrid contentHolder = new SDPGrid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Padding = new Thickness(0, 0, 0, (App.PageManager.ScreenWidth * 0.01) /2),
				Margin = new Thickness(0),
				RowSpacing = (App.PageManager.ScreenWidth * 0.01) /2
			};

			// One star column lets every card row span the full card width.
			contentHolder.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});

			// Card title is the location's customer name, bold and at the large size, so it stands
			// apart from the normal-size rows beneath it.
			SDPLabel location_title_label = new SDPLabel()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				FontSize = Large(),
				TextColor = SDPColorMaker.GetBlackColor(),
				FontAttributes = FontAttributes.Bold,
				Text = _location.CustomerName,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center
			};

			// Example: BillTo 1200 and ShipTo 7 give "Customer Number: 1200-007". The "000" format
			// pads ShipTo to at least three digits but never shortens it, so a ShipTo of 1234
			// stays "1234".
			SDPLabel customer_number_label = new SDPLabel
			{
				TextColor = SDPColorMaker.GetBlackColor(),
				Text = "Customer Number: " + _location.BillTo + "-" + _location.ShipTo.ToString("000"),
				LineBreakMode = LineBreakMode.TailTruncation,
				FontSize = Normal(),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(0),
			};

			// Planned time is shown as two-digit month and day plus 24-hour hours and minutes,
			// with no year and no time-zone suffix.
			SDPLabel next_delivery_timestamp_label = new SDPLabel()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				FontSize = Normal(),
				TextColor = SDPColorMaker.GetBlackColor(),
				FontAttributes = FontAttributes.None,
				Text = "Next Delivery Planned for: " + _nextRouteStopToCurrentLocation.PlannedDeliveryDateTime.ToString("MM/dd HH:mm"),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center
			};

			// Nested grid for the customer and delivery rows. Its spacing is twice the outer
			// grid's, for example 400 * 0.02 / 2 = 4 units on a 400-unit-wide screen.
			SDPGrid client_info_grid = new SDPGrid
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				RowSpacing = (App.PageManager.ScreenWidth * 0.02)/ 2
			};
			// Rows are added in the order they appear: title, customer number, planned time, then
			// the optional adjusted time, status, driver and optional helper.
			client_info_grid.AddRowAndView(location_title_label, 1, GridUnitType.Auto);
			client_info_grid.AddRowAndView(customer_number_label, 1, GridUnitType.Auto);
			client_info_grid.AddRowAndView(next_delivery_timestamp_label, 1, GridUnitType.Auto);

			// The adjusted-time row exists only when the adjusted and planned times differ. When
			// the two are equal, the card shows the planned time alone.
			if (!_nextRouteStopToCurrentLocation.AdjustedDeliveryDateTime.Equals(_nextRouteStopToCurrentLocation.PlannedDeliveryDateTime))
			{
				// Colored with the dark color that the color maker returns for the Modified route
				// modification type, passed as an int, and bolded so it differs from the plain
				// black planned row above it.
				SDPLabel next_delivery_adjusted_timestamp= new SDPLabel()
				{
					TextColor = SDPColorMaker.getDarkColorForRouteModificationType((int)SDPRouteModificationTypes.Modified),
					Text = "Next Delivery Adjusted to: " + _nextRouteStopToCurrentLocation.AdjustedDeliveryDateTime.ToString("MM/dd HH:mm"),
					LineBreakMode = LineBreakMode.TailTruncation,
					FontSize = Normal(),
					HorizontalTextAlignment = TextAlignment.Start,
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.Start,
					FontAttributes = FontAttributes.Bold,
					Margin = new Thickness(0),
				};
				// Because this add sits inside the condition, the status row that follows moves up
				// one position when the times match.
				client_info_grid.AddRowAndView(next_delivery_adjusted_timestamp, 1, GridUnitType.Auto);
			}


			// The status comes from the route stop, which receives the parent route's
			// HasDispatched flag. The stop alone is not the only input to the text.
			SDPLabel next_delivery_status_label = new SDPLabel()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				FontSize = Normal(),
				TextColor = SDPColorMaker.GetBlackColor(),
				FontAttributes = FontAttributes.None,
				Text = "Next Delivery Status: " + _nextRouteStopToCurrentLocation.GetOverallStatus(_nextRouteToCurrentLocation.HasDispatched),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center
			};

			// Status is always added. Unlike the adjusted-time and helper rows, it has no
			// condition.
			client_info_grid.AddRowAndView(next_delivery_status_label, 1, GridUnitType.Auto);

			// The driver name is read from the route, not from the stop, and is prefixed with a
			// fixed caption.
			SDPLabel driver_name_label = new SDPLabel()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				FontSize = Normal(),
				TextColor = SDPColorMaker.GetBlackColor(),
				FontAttributes = FontAttributes.None,
				Text = "Assigned Driver: " + _nextRouteToCurrentLocation.AssignedDriverName,
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center
			};


			// Driver row always follows status in the card.
			client_info_grid.AddRowAndView(driver_name_label, 1, GridUnitType.Auto);

			// The route method supplies the full text with no caption added here, unlike every
			// other row in this grid.
			SDPLabel driver_helper_name_label = new SDPLabel()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				FontSize = Normal(),
				TextColor = SDPColorMaker.GetBlackColor(),
				FontAttributes = FontAttributes.None,
				Text = _nextRouteToCurrentLocation.AssignedHelperOrSecondaryDriver(),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center
			};

			// When the route method returns an empty string, the row is never added, so the card
			// has no blank line at its end.
			if (driver_helper_name_label.Text != "")
			{
				client_info_grid.AddRowAndView(driver_helper_name_label, 1, GridUnitType.Auto);
			}

			// Despite its name, this white box is placed below the black rule. Against the white
			// card it works as a 3-unit gap before the address block.
			BoxView topSeperator = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetWhiteColor()
			};

			// Black 1-unit rule drawn directly under the client info grid.
			BoxView bottomSeperator = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetBlackColor()
			};

			// Vertical stack for the street address lines. This stack, cityStack and zip_label
			// share one tap recognizer, so the whole address block reacts to taps.
			StackLayout modifiedAddressHolder = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Spacing = 0,
				Orientation = StackOrientation.Vertical
			};



			// Tail truncation keeps a long street line on one line, cutting it at the end instead
			// of wrapping it.
			SDPLabel address1_label = new SDPLabel
			{
				TextColor = SDPColorMaker.GetThemeDarkBlue(),
				Text = _location.Address1,
				LineBreakMode = LineBreakMode.TailTruncation,
				FontSize = Normal(),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(0),
				FontAttributes = FontAttributes.Bold
			};
			// The first address line is always present, even when its text is empty.
			modifiedAddressHolder.Children.Add(address1_label);

			SDPLabel address2_label = new SDPLabel
			{
				TextColor = SDPColorMaker.GetThemeDarkBlue(),
				Text = _location.Address2,
				LineBreakMode = LineBreakMode.TailTruncation,
				FontSize = Normal(),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(0),
				FontAttributes = FontAttributes.Bold
			};
			// The second address line is added only when it is non-empty, so a one-line address
			// leaves no blank gap before the city row.
			if (address2_label.Text != "")
			{
				modifiedAddressHolder.Children.Add(address2_label);
			}

			// Horizontal row with city and state on the left and a glyph on the right. The glyph
			// label's FillAndExpand takes up the remaining width.
			StackLayout cityStack = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Spacing = 0,
				Orientation = StackOrientation.Horizontal
			};


			// Example: City "Springfield" and State "IL" show as "Springfield, IL". The comma and
			// space are added even when one part is empty.
			SDPLabel city_label = new SDPLabel
			{
				TextColor = SDPColorMaker.GetThemeDarkBlue(),
				Text = _location.City + ", " + _location.State,
				LineBreakMode = LineBreakMode.TailTruncation,
				FontSize = Normal(),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(0),
				FontAttributes = FontAttributes.Bold
			};

			// Font Awesome Solid glyph, right-aligned at the end of the city row. Its right margin
			// is 3% of screen width, for example 12 units on a 400-unit-wide screen.
			SDPLabel mapLabel = new SDPLabel
			{
				Text = "\uF054",
				TextColor = SDPColorMaker.GetLightGreyColor(),
				FontSize = Large(),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.End,
				Margin = new Thickness(0, 0, App.PageManager.ScreenWidth * 0.03, 0)
			};
			// The escaped character lies in the Unicode private-use range, so it depends on this
			// font being set to display as a glyph.
			mapLabel.SetFontAwesomeFont(FontAwesome.Solid);

			// City goes first and the glyph second, which puts the glyph at the trailing edge.
			cityStack.Children.Add(city_label);
			cityStack.Children.Add(mapLabel);

			// Zip code sits on its own row below the city row and carries the same tap recognizer
			// as the rest of the address.
			SDPLabel zip_label = new SDPLabel
			{
				TextColor = SDPColorMaker.GetThemeDarkBlue(),
				Text = _location.Zip,
				LineBreakMode = LineBreakMode.TailTruncation,
				FontSize = Normal(),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(0),
				FontAttributes = FontAttributes.Bold
			};

			// A single recognizer instance is shared by three views, so a tap on the address
			// lines, the city row or the zip row calls Map_Tapped, with the tapped view as sender.
			TapGestureRecognizer mapGestureRecognizer = new TapGestureRecognizer();
			mapGestureRecognizer.Tapped += (sender, e) => Map_Tapped(sender, e);
			modifiedAddressHolder.GestureRecognizers.Add(mapGestureRecognizer);
			// The city row receives taps through the same recognizer, including taps on its
			// trailing glyph.
			cityStack.GestureRecognizers.Add(mapGestureRecognizer);
			zip_label.GestureRecognizers.Add(mapGestureRecognizer);



			// White 3-unit gap that closes the address block, mirroring the gap above it.
			BoxView bottomSeperator2 = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetWhiteColor()
			};

			// Black 1-unit rule separating the address block from the phone row.
			BoxView bottomSeperator22 = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetBlackColor()
			};


			// The phone number comes from the route stop, not from the location, and is passed
			// through the shared phone formatter before display. The label has a 5-unit margin
			// above and below.
			SDPLabel contact_label = new SDPLabel
			{
				TextColor = SDPColorMaker.GetThemeDarkBlue(),
				Text = SDPStringSugar.PhoneNumberFormatter(_nextRouteStopToCurrentLocation.Phone),
				LineBreakMode = LineBreakMode.TailTruncation,
				FontSize = Normal(),
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Margin = new Thickness(0,5),
				FontAttributes = FontAttributes.Bold
			};
			// Only the phone label carries this recognizer; a tap on it calls Phone_Tapped.
			var phoneTap = new TapGestureRecognizer();
			phoneTap.Tapped += (sender, e) => Phone_Tapped(sender, e);
			contact_label.GestureRecognizers.Add(phoneTap);

			// Final black rule under the phone row.
			BoxView bottomSeperator3 = new BoxView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetBlackColor()
			};
			// Card order is: info grid, 1-unit black rule, 3-unit white gap, address lines, city
			// row, zip, 3-unit white gap, 1-unit black rule, phone, 1-unit black rule. The
			// Absolute entries give the separators their thin fixed sizes, and the Auto entries
			// follow their content.
			contentHolder.AddRowAndView(client_info_grid, 1, GridUnitType.Auto);
			contentHolder.AddRowAndView(bottomSeperator, 1, GridUnitType.Absolute);
			contentHolder.AddRowAndView(topSeperator, 3, GridUnitType.Absolute);
			contentHolder.AddRowAndView(modifiedAddressHolder, 1, GridUnitType.Auto);
			contentHolder.AddRowAndView(cityStack, 1, GridUnitType.Auto);
			contentHolder.AddRowAndView(zip_label, 1, GridUnitType.Auto);
			contentHolder.AddRowAndView(bottomSeperator2, 3, GridUnitType.Absolute);
			contentHolder.AddRowAndView(bottomSeperator22, 1, GridUnitType.Absolute);
			contentHolder.AddRowAndView(contact_label, 1, GridUnitType.Auto);
			contentHolder.AddRowAndView(bottomSeperator3, 1, GridUnitType.Absolute);
			// White, square-cornered, shadowless card around the client content, padded on every
			// side by 3% of screen width, for example 12 units at 400.
			SDPFrame clientHolder = new SDPFrame
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(App.PageManager.ScreenWidth * 0.03),
				BackgroundColor = SDPColorMaker.GetWhiteColor(),
				Content = contentHolder,
				HasShadow = false,
				BorderColor = SDPColorMaker.GetTransparentColor(),
				CornerRadius = 0
			};

			// Section A header. It is stored in a field, unlike the local labels of the client
			// card, so other members can reach it.
			aLabel = new SDPLabel
			{
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0),
				Padding = new Thickness(App.PageManager.ScreenWidth * 0.02),
				FontSize = Normal(),
				Text = "Lot Entry/Parking",
				TextColor = SDPColorMaker.GetWhiteColor(),
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};

			// Larger glyph inside the frame wired to CameraFrame_Tapped. Its negative left margin
			// pulls it toward the small glyph beside it.
			SDPLabel aButton1 = new SDPLabel
			{
				Text = "\uF030",
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(-5, 0, 0, 0),
				FontSize = Large(),
				HeightRequest = 28,
				WidthRequest = 28
			};
			aButton1.SetFontAwesomeFont(FontAwesome.Solid);

			// Small glyph with negative top and right margins of 5, which shift it up and into the
			// larger glyph so the two overlap.
			SDPLabel aButton2 = new SDPLabel
			{
				Text = "\uF055",
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Start,
				Margin = new Thickness(0, -5, -5, 0),
				FontSize = Small(),
				HeightRequest = 14,
				WidthRequest = 14
			};
			aButton2.SetFontAwesomeFont(FontAwesome.Solid);

			// Order matters here. The small glyph comes first, so its negative right margin and
			// the large glyph's negative left margin close the gap between them.
			StackLayout holderA = new StackLayout
			{
				Orientation = StackOrientation.Horizontal 
			};
			holderA.Children.Add(aButton2);
			holderA.Children.Add(aButton1);

			// Every frame in section A is built with the string "1", and sections B, C and D use
			// "2", "3" and "4". All four sections wire the same handlers, so this constructor
			// argument is the value that differs between otherwise matching tapped frames.
			SDPFrame button_holder = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "1")
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(5,0),
				Margin = new Thickness(0, 0, 5, 0),
				Content = holderA
			};

			// Glyph shown inside the frame wired to EditFrame_Tapped. It sits in its own frame so
			// it gets its own tap recognizer.
			SDPLabel aEditButton = new SDPLabel
			{
				Text = "\uF303",
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = Large(),
				HeightRequest = 28,
				WidthRequest = 28
			};
			aEditButton.SetFontAwesomeFont(FontAwesome.Solid);

			// Edit frame for section A; it takes the same "1" argument as the camera frame.
			SDPFrame edit_holder = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "1")
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(5, 0),
				Margin = new Thickness(0, 0, 5, 0),
				Content = aEditButton
			};

			// The header buttons start visible while the Save/Cancel stack starts hidden. Keeping
			// both in fields lets other members switch which one is shown.
			aTopButtonStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				IsVisible = true,
			};
			aTopButtonStack.Children.Add(button_holder);
			aTopButtonStack.Children.Add(edit_holder);


			// Dark blue header band with a star column for the title and a fixed 100-unit column
			// for the two header frames, in one auto-height row.
			Grid aOverlayGrid = new Grid
			{
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 0
			};

			aOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			aOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(100)
			});
			aOverlayGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Auto)
			});

			// Title goes in column 0 and the button stack in the fixed 100-unit column 1.
			aOverlayGrid.Children.Add(aLabel, 0, 0);
			aOverlayGrid.Children.Add(aTopButtonStack, 1, 0);



			// Row below the editor. A ColumnSpacing of 10 separates a star column from a fixed
			// 200-unit column that holds Save and Cancel.
			Grid aBottomOverlayGrid = new Grid
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 10
			};

			aBottomOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			aBottomOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(200)
			});

			// Three rows are defined, but only row 0 receives a child. The empty auto rows take no
			// height, while the fixed third row keeps 10 units below the buttons.
			aBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			aBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			aBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

			// Takes the first lot entry/parking artifact. If there is none, the result is null and
			// the section shows empty; if there are several, the earliest in _artifactList wins.
			SDPArtifact lotEntryArtifact = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.LotEntryParking);

			// The note is unescaped with Uri.UnescapeDataString, so "Gate%20B" displays as "Gate
			// B". A missing artifact or a null note becomes "", which leaves the placeholder
			// visible. The editor starts read-only with a 5000-character limit.
			aEditor = new Editor
			{
				Text = Uri.UnescapeDataString(lotEntryArtifact?.Note ?? ""),
				Placeholder = "No Notes Found",
				PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				FontSize = Normal(),
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				MaxLength = 5000,
				IsSpellCheckEnabled = false,
				TextColor = SDPColorMaker.GetBlackColor(),
				AutoSize = EditorAutoSizeOption.TextChanges,
				IsTextPredictionEnabled = true,
				IsReadOnly = true
			};

			// The keyboard capitalizes sentences and offers suggestions. It only matters once the
			// editor stops being read-only.
			aEditor.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Suggestions);

			// Text and color are chosen separately. With no artifact, the null-conditional yields
			// a null date, so the label reads "Last updated:  ET". When the editor text is empty,
			// the label is white against the white section frame and does not stand out. The " ET"
			// suffix is literal text; no time-zone conversion happens here.
			aLastUpdatedLabel = new SDPLabel
			{
				Margin = new Thickness(0),
				TextColor = aEditor.Text != "" ? SDPColorMaker.GetLighterTextColor() : SDPColorMaker.GetWhiteColor(),
				Text = "Last updated: " + lotEntryArtifact?.LastUpdatedDate.ToString("MM/dd/yy HH:mm") + " ET",
				FontSize = Small(),
				HorizontalTextAlignment = TextAlignment.End,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				FontAttributes = FontAttributes.Italic
			};

			// Editor and date label stacked vertically with 5 units of horizontal and 10 units of
			// vertical padding.
			StackLayout editorLastUpdatedLabelHolder = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(5,10),
				Children = { aEditor, aLastUpdatedLabel }
			};


			// Cancel label with a margin of 1.5% of screen width horizontally and 1% vertically,
			// for example 6 by 4 on a 400-unit-wide screen.
			SDPLabel aStackButton1 = new SDPLabel
			{
				Text = "Cancel",
				Margin = new Thickness((App.PageManager.ScreenWidth * 0.03)/2, (App.PageManager.ScreenWidth * 0.01)),
				CharacterSpacing = 1.5,
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = Normal(),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Silver, rounded Cancel frame requested at 90 by 30. The tap recognizer is attached
			// to this frame, not to the label inside it.
			SDPFrame aStackButton1Holder = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "1")
			{
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetSilverColor(),
				Content = aStackButton1,
				CornerRadius = 4,
				HeightRequest = 30,
				WidthRequest = 90,
				MinimumWidthRequest = 90,
				Padding = new Thickness(0),
			};


			// Save label with a wider horizontal margin of 2% of width, for example 8 units at
			// 400.
			SDPLabel aStackButton2 = new SDPLabel
			{
				Text = "Save",
				Margin = new Thickness((App.PageManager.ScreenWidth * 0.04) / 2, (App.PageManager.ScreenWidth * 0.01)),
				CharacterSpacing = 1.5,
				TextColor = SDPColorMaker.GetWhiteColor(),
				FontSize = Normal(),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Dark blue Save frame with a white border. Its 10-unit right margin keeps it away
			// from the card edge.
			SDPFrame aStackButton2Holder = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "1")
			{
				HasShadow = false,
				BorderColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				CornerRadius = 4,
				HeightRequest = 30,
				WidthRequest = 90,
				MinimumWidthRequest = 90,
				Margin = new Thickness(0, 0, 10, 0),
				Padding = new Thickness(0),
				Content = aStackButton2
			};

			// Cancel and Save start hidden, the reverse of the header button stack, which starts
			// visible.
			aButtonStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				Orientation = StackOrientation.Horizontal,
				IsVisible = false
			};
			aButtonStack.Children.Add(aStackButton1Holder);
			aButtonStack.Children.Add(aStackButton2Holder);
			// Column 1, row 0 is the fixed 200-unit right column of the bottom grid.
			aBottomOverlayGrid.Children.Add(aButtonStack, 1, 0);

			// Hidden at creation. It sits last in the section stack, below the image strip.
			aLoadingLabel = new SDPLabel
			{
				Text = "LOADING...",
				TextColor = SDPColorMaker.GetThemeDarkBlue(),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0),
				FontSize = ExtraLarge(),
				IsVisible = false
			};
			//CREATE DISPLAY IMAGE STACK

			_imageList_A = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness (5)
			};

			// Horizontal scroller with no scrollbar and a forced left-to-right flow, so the image
			// row starts at the left regardless of the device's layout direction.
			ScrollView aScrollViewer = new ScrollView
			{
				Orientation = ScrollOrientation.Horizontal,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
				FlowDirection = FlowDirection.LeftToRight,
				Content = _imageList_A
			};

			//SET EDITOR, IMAGE STACK, LOADING, AND BUTTONS TO OVERLAY ON OUR LABEL OVERLAY GRID
			aStack = new StackLayout
			{
				Margin = new Thickness(0, 0, 0, 10)
			};
			// Section order from top to bottom: header band, editor with date, button row, image
			// strip, loading label. aStack also has a 10-unit bottom margin that the B and C
			// stacks lack.
			aStack.Children.Add(aOverlayGrid);
			aStack.Children.Add(editorLastUpdatedLabelHolder);
			aStack.Children.Add(aBottomOverlayGrid);
			aStack.Children.Add(aScrollViewer);
			aStack.Children.Add(aLoadingLabel);

			//TAP RECOGNIZERS
			var tapGestureRecognizerTakePhotoA = new TapGestureRecognizer();
			// Each lambda passes its sender through unchanged, so the handler receives the tapped
			// frame itself, including that frame's constructor argument.
			tapGestureRecognizerTakePhotoA.Tapped += (sender, e) => CameraFrame_Tapped(sender, e);
			button_holder.GestureRecognizers.Add(tapGestureRecognizerTakePhotoA);

			var tapGestureRecognizerEditA = new TapGestureRecognizer();
			tapGestureRecognizerEditA.Tapped += (sender, e) => EditFrame_Tapped(sender, e);
			edit_holder.GestureRecognizers.Add(tapGestureRecognizerEditA);

			var tapGestureRecognizerSaveA = new TapGestureRecognizer();
			// Save is wired to the frame holder, so a tap anywhere in the 90 by 30 frame counts,
			// not only a tap on the text.
			tapGestureRecognizerSaveA.Tapped += (sender, e) => SaveFrame_Tapped(sender, e);
			aStackButton2Holder.GestureRecognizers.Add(tapGestureRecognizerSaveA);

			var tapGestureRecognizerCancelA = new TapGestureRecognizer();
			tapGestureRecognizerCancelA.Tapped += (sender, e) => CancelFrame_Tapped(sender, e);
			aStackButton1Holder.GestureRecognizers.Add(tapGestureRecognizerCancelA);



			// Section B repeats section A's structure for delivery suggestion artifacts, with its
			// own fields and the frame argument "2". Only the names, the header text and the
			// artifact type differ.
			bLabel = new SDPLabel
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Normal(),
				TextColor = SDPColorMaker.GetWhiteColor(),
				FontAttributes = FontAttributes.Bold,
				Padding = new Thickness(App.PageManager.ScreenWidth * 0.02),
				Margin = new Thickness(0),
				HorizontalTextAlignment = TextAlignment.Start,
				Text = "Driver Delivery Suggestions"
			};

			SDPLabel bButton1 = new SDPLabel
			{
				Text = "\uF030",
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(-5, 0, 0, 0),
				FontSize = Large(),
				HeightRequest = 28,
				WidthRequest = 28
			};
			bButton1.SetFontAwesomeFont(FontAwesome.Solid);

			SDPLabel bButton2 = new SDPLabel
			{
				Text = "\uF055",
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Start,
				Margin = new Thickness(0, -5, -5, 0),
				FontSize = Small(),
				HeightRequest = 14,
				WidthRequest = 14
			};
			bButton2.SetFontAwesomeFont(FontAwesome.Solid);

			StackLayout holderB = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			holderB.Children.Add(bButton2);
			holderB.Children.Add(bButton1);

			// Camera frame for section B, built with "2" so a tap here can be told apart from the
			// identical section A frame.
			SDPFrame button_holderB = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "2")
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(5, 0),
				Margin = new Thickness(0, 0, 5, 0),
				Content = holderB
			};

			SDPLabel bEditButton = new SDPLabel
			{
				Text = "\uF303",
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = Large(),
				HeightRequest = 28,
				WidthRequest = 28
			};
			bEditButton.SetFontAwesomeFont(FontAwesome.Solid);

			SDPFrame edit_holderB = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "2")
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(5, 0),
				Margin = new Thickness(0, 0, 5, 0),
				Content = bEditButton
			};

			// Section B's header button stack, visible at start. Its counterpart bButtonStack
			// starts hidden.
			bTopButtonStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				IsVisible = true,
			};
			bTopButtonStack.Children.Add(button_holderB);
			bTopButtonStack.Children.Add(edit_holderB);


			Grid bOverlayGrid = new Grid
			{
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 0
			};

			bOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			bOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(100)
			});
			bOverlayGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Auto)
			});

			bOverlayGrid.Children.Add(bLabel, 0, 0);
			bOverlayGrid.Children.Add(bTopButtonStack, 1, 0);



			// Same bottom grid as section A: a star column, a fixed 200-unit column and three rows
			// ending in a fixed 10-unit row.
			Grid bBottomOverlayGrid = new Grid
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 10
			};

			bBottomOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			bBottomOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(200)
			});

			bBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			bBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			bBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

			// Same lookup rule as section A: the first delivery suggestion artifact, or null. A
			// null gives an empty editor and a blank date.
			SDPArtifact deliverySuggestionArtifact = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.DriverDeliverySuggestion);

			// Unescaped note text, read-only at start, limited to 5000 characters. With no
			// artifact, the "No Notes Found" placeholder shows.
			bEditor = new Editor
			{
				Text = Uri.UnescapeDataString(deliverySuggestionArtifact?.Note ?? ""),
				Placeholder = "No Notes Found",
				PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				FontSize = Normal(),
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				MaxLength = 5000,
				IsSpellCheckEnabled = false,
				TextColor = SDPColorMaker.GetBlackColor(),
				AutoSize = EditorAutoSizeOption.TextChanges,
				IsTextPredictionEnabled = true,
				IsReadOnly = true
			};

			bEditor.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Suggestions);

			// Color follows the editor text, not whether the artifact exists, so an artifact with
			// an empty note also gets the white label.
			bLastUpdatedLabel = new SDPLabel
			{
				Margin = new Thickness(0),
				TextColor = bEditor.Text != "" ? SDPColorMaker.GetLighterTextColor() : SDPColorMaker.GetWhiteColor(),
				Text = "Last updated: " + deliverySuggestionArtifact?.LastUpdatedDate.ToString("MM/dd/yy HH:mm") + " ET",
				FontSize = Small(),
				HorizontalTextAlignment = TextAlignment.End,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				FontAttributes = FontAttributes.Italic
			};

			StackLayout editorLastUpdatedLabelHolderB = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(5, 10),
				Children = { bEditor, bLastUpdatedLabel }
			};


			SDPLabel bStackButton1 = new SDPLabel
			{
				Text = "Cancel",
				Margin = new Thickness((App.PageManager.ScreenWidth * 0.03) / 2, (App.PageManager.ScreenWidth * 0.01)),
				CharacterSpacing = 1.5,
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = Normal(),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Section B Cancel frame, carrying "2" like the other B frames.
			SDPFrame bStackButton1Holder = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "2")
			{
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetSilverColor(),
				Content = bStackButton1,
				CornerRadius = 4,
				HeightRequest = 30,
				WidthRequest = 90,
				MinimumWidthRequest = 90,
				Padding = new Thickness(0),
			};
			SDPLabel bStackButton2 = new SDPLabel
			{
				Text = "Save",
				Margin = new Thickness((App.PageManager.ScreenWidth * 0.04) / 2, (App.PageManager.ScreenWidth * 0.01)),
				CharacterSpacing = 1.5,
				TextColor = SDPColorMaker.GetWhiteColor(),
				FontSize = Normal(),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			SDPFrame bStackButton2Holder = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "2")
			{
				HasShadow = false,
				BorderColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				CornerRadius = 4,
				HeightRequest = 30,
				WidthRequest = 90,
				MinimumWidthRequest = 90,
				Margin = new Thickness(0, 0, 10, 0),
				Padding = new Thickness(0),
				Content = bStackButton2
			};


			// Hidden until other code reveals it, matching the other three sections.
			bButtonStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				Orientation = StackOrientation.Horizontal,
				IsVisible = false
			};
			bButtonStack.Children.Add(bStackButton1Holder);
			bButtonStack.Children.Add(bStackButton2Holder);
			bBottomOverlayGrid.Children.Add(bButtonStack, 1, 0);

			// Section B loading label, hidden at creation.
			bLoadingLabel = new SDPLabel
			{
				Text = "LOADING...",
				TextColor = SDPColorMaker.GetThemeDarkBlue(),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0),
				FontSize = ExtraLarge(),
				IsVisible = false
			};
			//CREATE DISPLAY IMAGE STACK

			_imageList_B = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(5)
			};

			// Image strip scroller for section B, styled like section A's.
			ScrollView bScrollViewer = new ScrollView
			{
				Orientation = ScrollOrientation.Horizontal,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
				FlowDirection = FlowDirection.LeftToRight,
				Content = _imageList_B
			};

			//SET EDITOR, IMAGE STACK, LOADING, AND BUTTONS TO OVERLAY ON OUR LABEL OVERLAY GRID
			bStack = new StackLayout();
			// bStack has no margin, unlike aStack's 10-unit bottom margin, so section B's content
			// ends flush with its frame.
			bStack.Children.Add(bOverlayGrid);
			bStack.Children.Add(editorLastUpdatedLabelHolderB);
			bStack.Children.Add(bBottomOverlayGrid);
			bStack.Children.Add(bScrollViewer);
			bStack.Children.Add(bLoadingLabel);

			//TAP RECOGNIZERS
			var tapGestureRecognizerTakePhotoB = new TapGestureRecognizer();
			// Section B's camera tap goes to the same CameraFrame_Tapped as every other section.
			tapGestureRecognizerTakePhotoB.Tapped += (sender, e) => CameraFrame_Tapped(sender, e);
			button_holderB.GestureRecognizers.Add(tapGestureRecognizerTakePhotoB);

			var tapGestureRecognizerEditB = new TapGestureRecognizer();
			tapGestureRecognizerEditB.Tapped += (sender, e) => EditFrame_Tapped(sender, e);
			edit_holderB.GestureRecognizers.Add(tapGestureRecognizerEditB);

			var tapGestureRecognizerCancelB = new TapGestureRecognizer();
			tapGestureRecognizerCancelB.Tapped += (sender, e) => CancelFrame_Tapped(sender, e);
			bStackButton1Holder.GestureRecognizers.Add(tapGestureRecognizerCancelB);

			var tapGestureRecognizerSaveB = new TapGestureRecognizer();
			tapGestureRecognizerSaveB.Tapped += (sender, e) => SaveFrame_Tapped(sender, e);
			bStackButton2Holder.GestureRecognizers.Add(tapGestureRecognizerSaveB);



			// Section C, titled "Safety", repeats the same structure for safety artifacts, with
			// the frame argument "3".
			cLabel = new SDPLabel
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Normal(),
				TextColor = SDPColorMaker.GetWhiteColor(),
				FontAttributes = FontAttributes.Bold,
				Padding = new Thickness(App.PageManager.ScreenWidth * 0.02),
				Margin = new Thickness(0),
				HorizontalTextAlignment = TextAlignment.Start,
				Text = "Safety"
			};

			SDPLabel cButton1 = new SDPLabel
			{
				Text = "\uF030",
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(-5, 0, 0, 0),
				FontSize = Large(),
				HeightRequest = 28,
				WidthRequest = 28
			};
			cButton1.SetFontAwesomeFont(FontAwesome.Solid);

			SDPLabel cButton2 = new SDPLabel
			{
				Text = "\uF055",
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Start,
				Margin = new Thickness(0, -5, -5, 0),
				FontSize = Small(),
				HeightRequest = 14,
				WidthRequest = 14
			};
			cButton2.SetFontAwesomeFont(FontAwesome.Solid);

			StackLayout holderC = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			holderC.Children.Add(cButton2);
			holderC.Children.Add(cButton1);

			// Camera frame for section C, built with "3".
			SDPFrame button_holderC = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "3")
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(5, 0),
				Margin = new Thickness(0, 0, 5, 0),
				Content = holderC
			};

			SDPLabel cEditButton = new SDPLabel
			{
				Text = "\uF303",
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = Large(),
				HeightRequest = 28,
				WidthRequest = 28
			};
			cEditButton.SetFontAwesomeFont(FontAwesome.Solid);

			SDPFrame edit_holderC = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "3")
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(5, 0),
				Margin = new Thickness(0, 0, 5, 0),
				Content = cEditButton
			};

			cTopButtonStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				IsVisible = true,
			};
			cTopButtonStack.Children.Add(button_holderC);
			cTopButtonStack.Children.Add(edit_holderC);


			// Header band for section C: a star title column beside a fixed 100-unit button
			// column.
			Grid cOverlayGrid = new Grid
			{
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 0
			};

			cOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			cOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(100)
			});
			cOverlayGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Auto)
			});

			cOverlayGrid.Children.Add(cLabel, 0, 0);
			cOverlayGrid.Children.Add(cTopButtonStack, 1, 0);



			// Bottom grid for section C, with the same three-row shape and fixed 10-unit last row
			// as sections A and B.
			Grid cBottomOverlayGrid = new Grid
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 10
			};

			cBottomOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			cBottomOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(200)
			});

			cBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			cBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			cBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

			// Takes the first artifact of the safety type, or null when there is none.
			SDPArtifact safetyArtifact = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.Safety);

			// Note text unescaped and read-only at start, like the other sections.
			cEditor = new Editor
			{
				Text = Uri.UnescapeDataString(safetyArtifact?.Note ?? ""),
				Placeholder = "No Notes Found",
				PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				FontSize = Normal(),
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				MaxLength = 5000,
				IsSpellCheckEnabled = false,
				TextColor = SDPColorMaker.GetBlackColor(),
				AutoSize = EditorAutoSizeOption.TextChanges,
				IsTextPredictionEnabled = true,
				IsReadOnly = true
			};

			cEditor.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Suggestions);

			// A missing safety artifact gives "Last updated:  ET" in white, against the white
			// frame.
			cLastUpdatedLabel = new SDPLabel
			{
				Margin = new Thickness(0),
				TextColor = cEditor.Text != "" ? SDPColorMaker.GetLighterTextColor() : SDPColorMaker.GetWhiteColor(),
				Text = "Last updated: " + safetyArtifact?.LastUpdatedDate.ToString("MM/dd/yy HH:mm") + " ET",
				FontSize = Small(),
				HorizontalTextAlignment = TextAlignment.End,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				FontAttributes = FontAttributes.Italic
			};

			StackLayout editorLastUpdatedLabelHolderC = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(5, 10),
				Children = { cEditor, cLastUpdatedLabel }
			};


			SDPLabel cStackButton1 = new SDPLabel
			{
				Text = "Cancel",
				Margin = new Thickness((App.PageManager.ScreenWidth * 0.03) / 2, (App.PageManager.ScreenWidth * 0.01)),
				CharacterSpacing = 1.5,
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = Normal(),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Section C Cancel frame, built with "3".
			SDPFrame cStackButton1Holder = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "3")
			{
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetSilverColor(),
				Content = cStackButton1,
				CornerRadius = 4,
				HeightRequest = 30,
				WidthRequest = 90,
				MinimumWidthRequest = 90,
				Padding = new Thickness(0),
			};
			SDPLabel cStackButton2 = new SDPLabel
			{
				Text = "Save",
				Margin = new Thickness((App.PageManager.ScreenWidth * 0.04) / 2, (App.PageManager.ScreenWidth * 0.01)),
				CharacterSpacing = 1.5,
				TextColor = SDPColorMaker.GetWhiteColor(),
				FontSize = Normal(),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			SDPFrame cStackButton2Holder = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "3")
			{
				HasShadow = false,
				BorderColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				CornerRadius = 4,
				HeightRequest = 30,
				WidthRequest = 90,
				MinimumWidthRequest = 90,
				Margin = new Thickness(0, 0, 10, 0),
				Padding = new Thickness(0),
				Content = cStackButton2
			};


			// Save/Cancel for section C, hidden at creation.
			cButtonStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				Orientation = StackOrientation.Horizontal,
				IsVisible = false
			};
			cButtonStack.Children.Add(cStackButton1Holder);
			cButtonStack.Children.Add(cStackButton2Holder);
			cBottomOverlayGrid.Children.Add(cButtonStack, 1, 0);

			cLoadingLabel = new SDPLabel
			{
				Text = "LOADING...",
				TextColor = SDPColorMaker.GetThemeDarkBlue(),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0),
				FontSize = ExtraLarge(),
				IsVisible = false
			};
			//CREATE DISPLAY IMAGE STACK

			_imageList_C = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(5)
			};

			// Section C image strip scroller.
			ScrollView cScrollViewer = new ScrollView
			{
				Orientation = ScrollOrientation.Horizontal,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
				FlowDirection = FlowDirection.LeftToRight,
				Content = _imageList_C
			};

			//SET EDITOR, IMAGE STACK, LOADING, AND BUTTONS TO OVERLAY ON OUR LABEL OVERLAY GRID
			cStack = new StackLayout();
			// Same child order as the other sections; cStack, like bStack, has no margin or
			// padding.
			cStack.Children.Add(cOverlayGrid);
			cStack.Children.Add(editorLastUpdatedLabelHolderC);
			cStack.Children.Add(cBottomOverlayGrid);
			cStack.Children.Add(cScrollViewer);
			cStack.Children.Add(cLoadingLabel);

			//TAP RECOGNIZERS
			var tapGestureRecognizerTakePhotoC = new TapGestureRecognizer();
			// Section C camera tap goes to the shared CameraFrame_Tapped.
			tapGestureRecognizerTakePhotoC.Tapped += (sender, e) => CameraFrame_Tapped(sender, e);
			button_holderC.GestureRecognizers.Add(tapGestureRecognizerTakePhotoC);

			var tapGestureRecognizerEditC = new TapGestureRecognizer();
			tapGestureRecognizerEditC.Tapped += (sender, e) => EditFrame_Tapped(sender, e);
			edit_holderC.GestureRecognizers.Add(tapGestureRecognizerEditC);

			var tapGestureRecognizerCancelC = new TapGestureRecognizer();
			tapGestureRecognizerCancelC.Tapped += (sender, e) => CancelFrame_Tapped(sender, e);
			cStackButton1Holder.GestureRecognizers.Add(tapGestureRecognizerCancelC);

			var tapGestureRecognizerSaveC = new TapGestureRecognizer();
			tapGestureRecognizerSaveC.Tapped += (sender, e) => SaveFrame_Tapped(sender, e);
			cStackButton2Holder.GestureRecognizers.Add(tapGestureRecognizerSaveC);



			// Section D, titled "Other", follows the same pattern with the argument "4". Its
			// bottom grid and outer stack differ slightly from the other sections.
			dLabel = new SDPLabel
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Normal(),
				TextColor = SDPColorMaker.GetWhiteColor(),
				FontAttributes = FontAttributes.Bold,
				Padding = new Thickness(App.PageManager.ScreenWidth * 0.02),
				Margin = new Thickness(0),
				HorizontalTextAlignment = TextAlignment.Start,
				Text = "Other"
			};

			SDPLabel dButton1 = new SDPLabel
			{
				Text = "\uF030",
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(-5, 0, 0, 0),
				FontSize = Large(),
				HeightRequest = 28,
				WidthRequest = 28
			};

			dButton1.SetFontAwesomeFont(FontAwesome.Solid);

			SDPLabel dButton2 = new SDPLabel
			{
				Text = "\uF055",
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Start,
				Margin = new Thickness(0, -5, -5, 0),
				FontSize = Small(),
				HeightRequest = 14,
				WidthRequest = 14
			};
			dButton2.SetFontAwesomeFont(FontAwesome.Solid);

			StackLayout holderD = new StackLayout
			{
				Orientation = StackOrientation.Horizontal
			};
			holderD.Children.Add(dButton2);
			holderD.Children.Add(dButton1);

			// Camera frame for section D, built with "4".
			SDPFrame button_holderD = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "4")
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(5, 0),
				Margin = new Thickness(0, 0, 5, 0),
				Content = holderD
			};

			SDPLabel dEditButton = new SDPLabel
			{
				Text = "\uF303",
				TextColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = Large(),
				HeightRequest = 28,
				WidthRequest = 28
			};
			dEditButton.SetFontAwesomeFont(FontAwesome.Solid);

			SDPFrame edit_holderD = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "4")
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(5, 0),
				Margin = new Thickness(0, 0, 5, 0),
				Content = dEditButton
			};

			// Section D header buttons, visible at start.
			dTopButtonStack = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				IsVisible = true,
			};
			dTopButtonStack.Children.Add(button_holderD);
			dTopButtonStack.Children.Add(edit_holderD);


			Grid dOverlayGrid = new Grid
			{
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.Start,
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 0
			};

			dOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			dOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(100)
			});
			dOverlayGrid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Auto)
			});

			dOverlayGrid.Children.Add(dLabel, 0, 0);
			dOverlayGrid.Children.Add(dTopButtonStack, 1, 0);



			// Bottom grid for section D, with the same columns as the others but a different row
			// set.
			Grid dBottomOverlayGrid = new Grid
			{
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 10
			};

			dBottomOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			dBottomOverlayGrid.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(200)
			});

			// This grid has four rows instead of three: two auto rows, a fixed 2-unit row and
			// another auto row. Only row 0 is filled, so it keeps 2 units below the buttons rather
			// than 10.
			dBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			dBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			dBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2) });
			dBottomOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			// Takes the first artifact of the Other type; with none, the editor is empty and the
			// date is blank.
			SDPArtifact otherArtifact = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.Other);

			// Same editor settings as the other sections; the read-only state and the
			// 5000-character limit apply here too.
			dEditor = new Editor
			{
				Text = Uri.UnescapeDataString(otherArtifact?.Note ?? ""),
				Placeholder = "No Notes Found",
				PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(),
				FontSize = Normal(),
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				MaxLength = 5000,
				IsSpellCheckEnabled = false,
				TextColor = SDPColorMaker.GetBlackColor(),
				AutoSize = EditorAutoSizeOption.TextChanges,
				IsTextPredictionEnabled = true,
				IsReadOnly = true
			};

			dEditor.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Suggestions);

			// Same color rule: white when the editor text is empty, lighter text color otherwise.
			dLastUpdatedLabel = new SDPLabel
			{
				Margin = new Thickness(0),
				TextColor = dEditor.Text != "" ? SDPColorMaker.GetLighterTextColor() : SDPColorMaker.GetWhiteColor(),
				Text = "Last updated: " + otherArtifact?.LastUpdatedDate.ToString("MM/dd/yy HH:mm") + " ET",
				FontSize = Small(),
				HorizontalTextAlignment = TextAlignment.End,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				FontAttributes = FontAttributes.Italic
			};

			StackLayout editorLastUpdatedLabelHolderD = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(5, 10),
				Children = { dEditor, dLastUpdatedLabel }
			};


			SDPLabel dStackButton1 = new SDPLabel
			{
				Text = "Cancel",
				Margin = new Thickness((App.PageManager.ScreenWidth * 0.03) / 2, (App.PageManager.ScreenWidth * 0.01)),
				CharacterSpacing = 1.5,
				TextColor = SDPColorMaker.GetLighterTextColor(),
				FontSize = Normal(),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			// Section D Cancel frame, built with "4".
			SDPFrame dStackButton1Holder = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "4")
			{
				HasShadow = false,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetSilverColor(),
				Content = dStackButton1,
				CornerRadius = 4,
				HeightRequest = 30,
				WidthRequest = 90,
				MinimumWidthRequest = 90,
				Padding = new Thickness(0),
			};
			SDPLabel dStackButton2 = new SDPLabel
			{
				Text = "Save",
				Margin = new Thickness((App.PageManager.ScreenWidth * 0.04) / 2, (App.PageManager.ScreenWidth * 0.01)),
				CharacterSpacing = 1.5,
				TextColor = SDPColorMaker.GetWhiteColor(),
				FontSize = Normal(),
				FontAttributes = FontAttributes.Bold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			SDPFrame dStackButton2Holder = new SDPFrame(0, ObjectIdentifierTypes.Artifact, "4")
			{
				HasShadow = false,
				BorderColor = SDPColorMaker.GetWhiteColor(),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetThemeDarkBlue(),
				CornerRadius = 4,
				HeightRequest = 30,
				WidthRequest = 90,
				MinimumWidthRequest = 90,
				Margin = new Thickness(0, 0, 10, 0),
				Padding = new Thickness(0),
				Content = dStackButton2
			};


			// Save/Cancel for section D, hidden at creation.
			dButtonStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.End,
				Orientation = StackOrientation.Horizontal,
				IsVisible = false
			};
			dButtonStack.Children.Add(dStackButton1Holder);
			dButtonStack.Children.Add(dStackButton2Holder);
			dBottomOverlayGrid.Children.Add(dButtonStack, 1, 0);

			dLoadingLabel = new SDPLabel
			{
				Text = "LOADING...",
				TextColor = SDPColorMaker.GetThemeDarkBlue(),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(0),
				FontSize = ExtraLarge(),
				IsVisible = false
			};
			//CREATE DISPLAY IMAGE STACK

			_imageList_D = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(5)
			};

			// Section D image strip scroller.
			ScrollView dScrollViewer = new ScrollView
			{
				Orientation = ScrollOrientation.Horizontal,
				BackgroundColor = SDPColorMaker.GetPickerBGColor(),
				HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
				FlowDirection = FlowDirection.LeftToRight,
				Content = _imageList_D
			};

			//SET EDITOR, IMAGE STACK, LOADING, AND BUTTONS TO OVERLAY ON OUR LABEL OVERLAY GRID
			dStack = new StackLayout
			{
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness(0, 0, 0, 10)
			};
			// dStack uses a 10-unit bottom padding and Start vertical alignment, where aStack uses
			// a 10-unit bottom margin and the B and C stacks use neither.
			dStack.Children.Add(dOverlayGrid);
			dStack.Children.Add(editorLastUpdatedLabelHolderD);
			dStack.Children.Add(dBottomOverlayGrid);
			dStack.Children.Add(dScrollViewer);
			dStack.Children.Add(dLoadingLabel);

			//TAP RECOGNIZERS
			var tapGestureRecognizerTakePhotoD = new TapGestureRecognizer();
			// Section D camera tap goes to the shared CameraFrame_Tapped.
			tapGestureRecognizerTakePhotoD.Tapped += (sender, e) => CameraFrame_Tapped(sender, e);
			button_holderD.GestureRecognizers.Add(tapGestureRecognizerTakePhotoD);

			var tapGestureRecognizerEditD = new TapGestureRecognizer();
			tapGestureRecognizerEditD.Tapped += (sender, e) => EditFrame_Tapped(sender, e);
			edit_holderD.GestureRecognizers.Add(tapGestureRecognizerEditD);

			var tapGestureRecognizerCancelD = new TapGestureRecognizer();
			tapGestureRecognizerCancelD.Tapped += (sender, e) => CancelFrame_Tapped(sender, e);
			dStackButton1Holder.GestureRecognizers.Add(tapGestureRecognizerCancelD);

			var tapGestureRecognizerSaveD = new TapGestureRecognizer();
			tapGestureRecognizerSaveD.Tapped += (sender, e) => SaveFrame_Tapped(sender, e);
			dStackButton2Holder.GestureRecognizers.Add(tapGestureRecognizerSaveD);


			// Each section sits in its own white, square, unpadded, shadowless frame.
			SDPFrame holder1 = new SDPFrame
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetWhiteColor(),
				Padding = new Thickness(0),
				HasShadow = false,
				CornerRadius = 0,
				Content = aStack
			};

			SDPFrame holder2 = new SDPFrame
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetWhiteColor(),
				Padding = new Thickness(0),
				HasShadow = false,
				CornerRadius = 0,
				Content = bStack
			};

			SDPFrame holder3 = new SDPFrame
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetWhiteColor(),
				Padding = new Thickness(0),
				HasShadow = false,
				CornerRadius = 0,
				Content = cStack
			};

			SDPFrame holder4 = new SDPFrame
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = SDPColorMaker.GetWhiteColor(),
				Padding = new Thickness(0),
				HasShadow = false,
				CornerRadius = 0,
				Content = dStack
			};

			// Uses DateTime.Now at the moment the body is built, so it records when CreateBody
			// ran. The format adds a two-digit year, unlike the delivery rows.
			SDPLabel lastRefreshLable = new SDPLabel
			{
				Margin = new Thickness(0, App.PageManager.ScreenWidth * 0.03),
				Padding = new Thickness(0, 5),
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				TextColor = SDPColorMaker.GetDarkGreyColor(),
				Text = "Last refreshed " + DateTime.Now.ToString("MM/dd/yy HH:mm"),
				FontSize = Small(),
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				FontAttributes = FontAttributes.None
			};


			//The body holder.
			SDPGrid bodyHolder = new SDPGrid(0)
			{
				BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey(),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowSpacing = 0,
				Padding = new Thickness(App.PageManager.ScreenWidth * 0.03)
			};

			// Height of the final empty row: a third of screen height on Android and a fifth
			// elsewhere. On an 800-unit-high screen that is about 266.7 versus 160 units.
			double bottomSpacerHeight = 0;
			if (Device.RuntimePlatform == Device.Android)
			{
				bottomSpacerHeight = App.PageManager.ScreenHeight / 3;
			}
			else
			{
				bottomSpacerHeight = App.PageManager.ScreenHeight / 5;
			}
			// One star column, so every card and section takes the full body width inside the 3%
			// padding.
			bodyHolder.ColumnDefinitions.Add(new ColumnDefinition
			{
				Width = new GridLength(1, GridUnitType.Star)
			});
			// Nine auto rows come before the spacer. Children fill rows 0, 3, 4, 5, 6 and 7; rows
			// 1, 2 and 8 get nothing, and with RowSpacing 0 those empty auto rows take no height.
			bodyHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			bodyHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			bodyHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			bodyHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			bodyHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			bodyHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			bodyHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			bodyHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			bodyHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			// The fixed spacer is the tenth row (index 9). It leaves empty scrollable space after
			// the last-refreshed label.
			bodyHolder.RowDefinitions.Add(new RowDefinition { Height = new GridLength(bottomSpacerHeight)});

			// Client card goes in row 0, then sections A to D in rows 3 to 6, then the refresh
			// label in row 7.
			bodyHolder.Children.Add(clientHolder, 0, 0);
			bodyHolder.Children.Add(holder1, 0, 3);
			bodyHolder.Children.Add(holder2, 0, 4);
			bodyHolder.Children.Add(holder3, 0, 5);
			bodyHolder.Children.Add(holder4, 0, 6);
			bodyHolder.Children.Add(lastRefreshLable, 0, 7);

			// The finished tree is attached to the scroll view inside the refresh layout only at
			// this point.
			holder.Content = bodyHolder;
			// The refresh layout goes into column 0, row 1 of _mainGrid, which must already exist
			// before CreateBody runs.
			_mainGrid.Children.Add(_refreshView, 0, 1);
		}
	}
}
