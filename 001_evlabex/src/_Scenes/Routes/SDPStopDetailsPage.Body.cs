/*
 * Builds the whole body of the stop details page in one pass and attaches it to the page's main
 * grid. The top part shows fixed stop, customer, schedule and driver rows, then tappable address
 * and phone lines, then weight, cube and case tables. Below these come four note sections (lot
 * entry/parking, delivery suggestions, safety, other), each seeded from the first matching
 * artifact in _artifactList. Everything is wrapped in a scroll view inside a pull-to-refresh
 * layout. The method reads _location, _parentRoute, _artifactList, _billTo, _shipTo and
 * _driverCommentsVisible, and stores the section editors, labels and stacks in fields that the tap
 * handlers use afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using evlabex._Helpers;
using evlabex._Models;
using evlabex._Logic;
using evlabex._CustomViewElements;
using evlabex._Scenes.Common;


namespace evlabex._Scenes.Routes
{
    public partial class SDPStopDetailsPage : SDPContentPage
    {
        /// <summary>
        /// Declared async void so it can await the driver-comment lookup near the end. Its caller
        /// gets control back at that await, before the body is attached to _mainGrid. _location,
        /// its Stop, _parentRoute and _artifactList are dereferenced without null checks, so they
        /// must be set before this runs. The last two statements attach the finished tree, so
        /// nothing built here is on screen until every earlier step, including the await, has
        /// completed.
        /// </summary>
        private async void CreateBody()
        {
			// Outer container with one star row and one star column, so its single child, the
			// pull-to-refresh view added at the end, fills all the space this grid receives.
			SDPGrid bodyGrid = new SDPGrid(0) { BackgroundColor = SDPColorMaker.GetThemeBackgroundGrey(), VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.FillAndExpand, RowSpacing = 1 };
			bodyGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			bodyGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


			// Spacing scales with screen width rather than using fixed units. With ScreenWidth
			// 400, both the bottom padding and the row spacing are 400 * 0.01 / 2 = 2. The field
			// is kept because the driver-comments step at the end appends more rows to this same
			// grid after the await.
			_contentGrid = new SDPGrid(0) { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetWhiteColor(), Padding = new Thickness(0, 0, 0, (App.PageManager.ScreenWidth * (0.01) / 2)), Margin = new Thickness(0), RowSpacing = (App.PageManager.ScreenWidth * (0.01) / 2) };
			_contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			// StopNumber is turned into text with ToString, so this label reads, for example,
			// "Stop 5". Bold and Medium set it apart from the normal-size rows below it.
			SDPLabel stopNumberLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Stop " + _location.Stop.StopNumber.ToString(), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Medium(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0), FontAttributes = FontAttributes.Bold };
			SDPLabel customerNameLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = _location.Stop.CustomerName, LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0), FontAttributes = FontAttributes.None };
			// ShipTo is padded to three digits with the "000" format while BillTo is not padded.
			// For example, BillTo 1234 and ShipTo 7 give "Customer: 1234-007".
			SDPLabel customerNumberLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Customer: " + _location.Stop.BillTo.ToString() +"-"+  _location.Stop.ShipTo.ToString("000"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			// The "MM/dd HH:mm" format leaves out the year and seconds and uses a 24-hour clock,
			// so 9:05 in the evening on the fourteenth of March shows as "03/14 21:05".
			SDPLabel scheduleLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Schedule: " + _location.Stop.PlannedDeliveryDateTime.ToString("MM/dd HH:mm"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			// Both actual-time labels are always built, but each is placed into topGrid only by
			// the checks further down.
			SDPLabel actualArrivalLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Actual Arrival: " + _location.Stop.TelogisArrivalDeliveryDateTime.ToString("MM/dd HH:mm"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			SDPLabel actualDepartureLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Actual Departure: " + _location.Stop.TelogisDepartureDeliveryDateTime.ToString("MM/dd HH:mm"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			// The status text depends on whether the parent route has dispatched, because
			// _parentRoute.HasDispatched is passed into GetOverallStatus.
			SDPLabel stopMarkedAs = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Status: " + _location.Stop.GetOverallStatus(_parentRoute.HasDispatched), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			SDPLabel driverName = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Assigned Driver: " + _parentRoute.AssignedDriverName, LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			// Unlike the driver row, this label has no prefix. Its whole text is whatever
			// AssignedHelperOrSecondaryDriver returns, and that text decides below whether the row
			// is shown.
			SDPLabel helper = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = _parentRoute.AssignedHelperOrSecondaryDriver(), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			// A plain box used as a bottom spacer for topGrid. It is given a fixed 3-unit row when
			// it is added below.
			BoxView topFrameSeperator = new BoxView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetWhiteColor() };


			// Padding is 3% of screen width on all sides and rows are 1% apart. With ScreenWidth
			// 400 that gives 12 padding and 400 * 0.02 / 2 = 4 row spacing. The transparent
			// background lets _contentGrid's color show through.
			SDPGrid topGrid = new SDPGrid(0) { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(0), Padding = (new Thickness(App.PageManager.ScreenWidth * (0.03))), BackgroundColor = SDPColorMaker.GetTransparentColor(), RowSpacing = (App.PageManager.ScreenWidth * (0.02) / 2) };
			topGrid.AddRowAndView(stopNumberLabel, 1, GridUnitType.Auto);
			topGrid.AddRowAndView(customerNameLabel, 1, GridUnitType.Auto);
			topGrid.AddRowAndView(customerNumberLabel, 1, GridUnitType.Auto);
			topGrid.AddRowAndView(scheduleLabel, 1, GridUnitType.Auto);
			// Only the formatted month, day and time are compared. A value that formats to "01/01
			// 00:00" keeps the arrival row out, and that includes DateTime's default value (year
			// 1, January 1, midnight). Any other value adds the row.
			if (_location.Stop.TelogisArrivalDeliveryDateTime.ToString("MM/dd HH:mm") != "01/01 00:00")
			{
				topGrid.AddRowAndView(actualArrivalLabel, 1, GridUnitType.Auto);
			}
			// Uses the same formatted-string test as the arrival row, applied to the departure
			// time, so the two rows appear or stay hidden independently of each other.
			if (_location.Stop.TelogisDepartureDeliveryDateTime.ToString("MM/dd HH:mm") != "01/01 00:00")
			{
				topGrid.AddRowAndView(actualDepartureLabel, 1, GridUnitType.Auto);
			}


			// DateTime.Equals compares exact ticks, not the displayed minutes. A planned time of
			// 09:00:00 and an adjusted time of 09:00:30 count as different, so the "Adjusted to"
			// row appears even though both show "09:00".
			if ((_location.Stop.AdjustedDeliveryDateTime.Equals(_location.Stop.PlannedDeliveryDateTime) == false))
			{
				// The color comes from the route-modification palette. The Modified enum member is
				// cast to int because getDarkColorForRouteModificationType takes a number. Bold
				// text sets this row apart from the plain schedule row above it.
				SDPLabel adjustedLabel = new SDPLabel(0) { TextColor = SDPColorMaker.getDarkColorForRouteModificationType((int)SDPRouteModificationTypes.Modified), Text = "Adjusted to: " + _location.Stop.AdjustedDeliveryDateTime.ToString("MM/dd HH:mm"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0), FontAttributes = FontAttributes.Bold };
				topGrid.AddRowAndView(adjustedLabel, 1, GridUnitType.Auto);
			}

			// Status and assigned-driver rows are added unconditionally, after the optional
			// adjusted row, so they always appear in this order beneath the schedule block.
			topGrid.AddRowAndView(stopMarkedAs, 1, GridUnitType.Auto);
			topGrid.AddRowAndView(driverName, 1, GridUnitType.Auto);
			// The helper row is only added when the helper text is not empty.
			if (helper.Text != "")
			{
				topGrid.AddRowAndView(helper, 1, GridUnitType.Auto);
			}
			// Passing 3 with Absolute makes this spacer row a fixed 3 units high instead of sizing
			// to its content like the Auto rows above.
			topGrid.AddRowAndView(topFrameSeperator, 3, GridUnitType.Absolute);


			// The border and inner boxes form a 1-unit black rule followed by a 4-unit white gap,
			// once they are placed with Absolute heights below.
			BoxView addressFrameBorder = new BoxView(){VerticalOptions = LayoutOptions.FillAndExpand,HorizontalOptions= LayoutOptions.FillAndExpand,BackgroundColor = SDPColorMaker.GetBlackColor(),Margin = new Thickness(0) };
			BoxView addressFrameInner = new BoxView(){VerticalOptions = LayoutOptions.FillAndExpand,HorizontalOptions= LayoutOptions.FillAndExpand,BackgroundColor = SDPColorMaker.GetWhiteColor(), };

			// The left margin of 3% of screen width matches topGrid's padding, so the address text
			// lines up with the stop details above it.
			SDPLabel streetLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetThemeDarkBlue(), Text = _location.Stop.Address, LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(App.PageManager.ScreenWidth * (0.03), 0, 0, 0), FontAttributes = FontAttributes.Bold };
			// This one recognizer instance is also attached to addressStack and zipLabel below, so
			// a tap on the street, city/state or zip line all go through AddressLabel_Tapped.
			TapGestureRecognizer addressTapGesture = new TapGestureRecognizer(); addressTapGesture.Tapped += (sender, e) => { AddressLabel_Tapped(sender, e); }; streetLabel.GestureRecognizers.Add(addressTapGesture);

			// The sequence of these AddRowAndView calls fixes the vertical order on screen:
			// details block, rule, gap, then the street line.
			_contentGrid.AddRowAndView(topGrid, 1, GridUnitType.Auto);
			_contentGrid.AddRowAndView(addressFrameBorder, 1, GridUnitType.Absolute);
			_contentGrid.AddRowAndView(addressFrameInner, 4, GridUnitType.Absolute);
			_contentGrid.AddRowAndView(streetLabel, 1, GridUnitType.Auto);



			// A horizontal stack, so the city/state text and the trailing icon share one row.
			// Spacing is 0 and the left margin matches the street label.
			StackLayout addressStack = new StackLayout() { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(App.PageManager.ScreenWidth * (0.03), 0, 0, 0), Padding = new Thickness(0), BackgroundColor = SDPColorMaker.GetTransparentColor(), Spacing=0, Orientation=StackOrientation.Horizontal };
			SDPLabel cityStateLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetThemeDarkBlue(), Text = _location.Stop.City + ", " + _location.Stop.State, LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0), FontAttributes = FontAttributes.Bold };
			// FillAndExpand, together with end alignment, pushes this glyph to the far right of
			// addressStack. Its right margin of 3% of screen width mirrors the left margin of the
			// text.
			SDPLabel nextArrow = new SDPLabel(0) { Text = "\uF054", TextColor = SDPColorMaker.GetLightGreyColor(), FontSize = SDPLabel.Large(), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions= LayoutOptions.FillAndExpand, HorizontalTextAlignment= TextAlignment.End, VerticalTextAlignment=TextAlignment.Center, Margin = new Thickness(0,0,App.PageManager.ScreenWidth * (0.03),0) };
			// The glyph in Text only renders as intended once this font is applied, and each icon
			// label in this method makes the same call.
			nextArrow.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);
			addressStack.Children.Add(cityStateLabel);
			addressStack.Children.Add(nextArrow);
			_contentGrid.AddRowAndView(addressStack,1,GridUnitType.Auto);
			// Attaching the shared recognizer to the whole stack makes both the city/state text
			// and the trailing glyph respond to a tap.
			addressStack.GestureRecognizers.Add(addressTapGesture);



			// Same color, weight and left margin as the street and city lines, so the three
			// address lines read as one tappable block.
			SDPLabel zipLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetThemeDarkBlue(), Text = _location.Stop.Zip, LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(App.PageManager.ScreenWidth * (0.03), 0, 0, 0), FontAttributes = FontAttributes.Bold };
			_contentGrid.AddRowAndView(zipLabel, 1, GridUnitType.Auto);
			zipLabel.GestureRecognizers.Add(addressTapGesture);


			BoxView addressBottomFill = new BoxView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetWhiteColor() };
			// A fixed 4-unit white spacer that closes the address block before the phone rule.
			_contentGrid.AddRowAndView(addressBottomFill, 4, GridUnitType.Absolute);



			// One-unit black rule separating the address block from the phone line. The weight,
			// cube, case and driver-comment sections use the same kind of rule.
			BoxView phoneLineView = new BoxView(){VerticalOptions = LayoutOptions.FillAndExpand,HorizontalOptions= LayoutOptions.FillAndExpand,BackgroundColor = SDPColorMaker.GetBlackColor(),Margin = new Thickness(0) };
			_contentGrid.AddRowAndView(phoneLineView, 1, GridUnitType.Absolute);

			
			// The raw Phone value goes through SDPStringSugar.PhoneNumberFormatter before display.
			// The Thickness(horizontal, vertical) margin gives 12 left and right and 5 above and
			// below when ScreenWidth is 400.
			SDPLabel phoneLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetThemeDarkBlue(), Text = SDPStringSugar.PhoneNumberFormatter(_location.Stop.Phone), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(App.PageManager.ScreenWidth * (0.03), 5), FontAttributes = FontAttributes.Bold };
			_contentGrid.AddRowAndView(phoneLabel, 1, GridUnitType.Auto);
			// The phone line has its own recognizer and handler, separate from the address taps
			// above.
			var tapGestureRecognizer = new TapGestureRecognizer(); tapGestureRecognizer.Tapped += (sender, e) => { PhoneLabel_Tapped(sender, e); }; phoneLabel.GestureRecognizers.Add(tapGestureRecognizer);

			BoxView weightLineView = new BoxView(){VerticalOptions = LayoutOptions.FillAndExpand,HorizontalOptions= LayoutOptions.FillAndExpand,BackgroundColor = SDPColorMaker.GetBlackColor(),Margin = new Thickness(0) };
			_contentGrid.AddRowAndView(weightLineView, 1, GridUnitType.Absolute);

			// Padding uses 3% of screen width horizontally and 2% vertically, so ScreenWidth 400
			// gives 12 and 8. Rows are 8 apart.
			SDPGrid weightGrid = new SDPGrid(0) { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetTransparentColor(), Margin = new Thickness(0), Padding = (new Thickness(App.PageManager.ScreenWidth * (0.03), App.PageManager.ScreenWidth * (0.02))), RowSpacing = (App.PageManager.ScreenWidth * (0.02)) };
			// Two star columns split the width equally: column 0 holds the heading and total,
			// column 1 the per-zone breakdown.
			weightGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			weightGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			weightGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			weightGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			// Three Auto rows: the heading sits at (0,0) and the total at (0,1), while Ref, Frozen
			// and Dry fill rows 0 to 2 of column 1. Cell (0,2) stays empty.
			weightGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			SDPLabel weightTotalLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Weight (LBs)", LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0), FontAttributes = FontAttributes.Bold };
			weightGrid.Children.Add(weightTotalLabel, 0, 0);

			// The "N0" format rounds to a whole number and adds group separators, so a weight of
			// 12345.6 shows as "Total: 12,346" under a culture that groups with commas.
			SDPLabel weightTotal = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Total: " + _location.Stop.Weight.ToString("N0"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			weightGrid.Children.Add(weightTotal, 0, 1);

			SDPLabel weightFirstSide = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Ref: " + _location.Stop.WeightCooler.ToString("N0"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			weightGrid.Children.Add(weightFirstSide, 1, 0);

			SDPLabel weightSecondSide = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Frozen: " + _location.Stop.WeightFreezer.ToString("N0"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			weightGrid.Children.Add(weightSecondSide, 1, 1);

			SDPLabel weightDry = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Dry: " + _location.Stop.WeightDry.ToString("N0"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			weightGrid.Children.Add(weightDry, 1, 2);

			_contentGrid.AddRowAndView(weightGrid, 1, GridUnitType.Auto);



			// Built with the same two-column, three-row shape and spacing as weightGrid, but
			// holding cube values.
			SDPGrid cubeGrid = new SDPGrid(0) { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetTransparentColor(), Margin = new Thickness(0), Padding = (new Thickness(App.PageManager.ScreenWidth * (0.03), App.PageManager.ScreenWidth * (0.02))), RowSpacing = (App.PageManager.ScreenWidth * (0.02)) };
			cubeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			cubeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			cubeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			cubeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			cubeGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			// Although this rule is created after cubeGrid, it is placed into _contentGrid first,
			// so it appears between the weight table and the cube table.
			BoxView cubeLineView = new BoxView(){VerticalOptions = LayoutOptions.FillAndExpand,HorizontalOptions= LayoutOptions.FillAndExpand,BackgroundColor = SDPColorMaker.GetBlackColor(),Margin = new Thickness(0) };
			_contentGrid.AddRowAndView(cubeLineView, 1, GridUnitType.Absolute);

			SDPLabel cubeTotalLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Cubes", LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0),FontAttributes=FontAttributes.Bold };
			cubeGrid.Children.Add(cubeTotalLabel, 0, 0);

			// Cube values use the same "N0" rounding as weights, so fractional cubes are shown as
			// whole numbers.
			SDPLabel cubeTotal = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Total: " +_location.Stop.Cubes.ToString("N0"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			cubeGrid.Children.Add(cubeTotal, 0, 1);

			SDPLabel cubeFirstSide = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Ref: " + _location.Stop.CubesCooler.ToString("N0"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			cubeGrid.Children.Add(cubeFirstSide, 1, 0);

			SDPLabel cubeSecondSide = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Frozen: " + _location.Stop.CubesFreezer.ToString("N0"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			cubeGrid.Children.Add(cubeSecondSide, 1, 1);

			SDPLabel cubeThirdSide = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Dry: " + _location.Stop.CubesDry.ToString("N0"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			cubeGrid.Children.Add(cubeThirdSide, 1, 2);

			_contentGrid.AddRowAndView(cubeGrid, 1, GridUnitType.Auto);

			// The third table repeats the weight and cube layout for case counts.
			SDPGrid casesGrid = new SDPGrid(0) { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetTransparentColor(), Margin = new Thickness(0), Padding = (new Thickness(App.PageManager.ScreenWidth * (0.03), App.PageManager.ScreenWidth * (0.02))), RowSpacing = (App.PageManager.ScreenWidth * (0.02)) };
			casesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			casesGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			casesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			casesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			casesGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			// As with the cube rule, this separator goes into _contentGrid before casesGrid, so it
			// draws above the cases table.
			BoxView casesLineView = new BoxView(){VerticalOptions = LayoutOptions.FillAndExpand,HorizontalOptions= LayoutOptions.FillAndExpand,BackgroundColor = SDPColorMaker.GetBlackColor(),Margin = new Thickness(0) };
			_contentGrid.AddRowAndView(casesLineView, 1, GridUnitType.Absolute);

			SDPLabel casesTotalLabel = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Cases", LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0), FontAttributes=FontAttributes.Bold };
			casesGrid.Children.Add(casesTotalLabel, 0, 0);

			SDPLabel casesTotal = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Total: " + _location.Stop.Cases.ToString("N0"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			casesGrid.Children.Add(casesTotal, 0, 1);

			SDPLabel casesFirstSide = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Ref: " + _location.Stop.CasesCooler.ToString("N0"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			casesGrid.Children.Add(casesFirstSide, 1, 0);

			SDPLabel casesSecondSide = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Frozen: " + _location.Stop.CasesFreezer.ToString("N0"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			casesGrid.Children.Add(casesSecondSide, 1, 1);

			SDPLabel casesThirdSide = new SDPLabel(0) { TextColor = SDPColorMaker.GetBlackColor(), Text = "Dry: " + _location.Stop.CasesDry.ToString("N0"), LineBreakMode = LineBreakMode.TailTruncation, FontSize = SDPLabel.Normal(), HorizontalTextAlignment = TextAlignment.Start, VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0) };
			casesGrid.Children.Add(casesThirdSide, 1, 2);

			_contentGrid.AddRowAndView(casesGrid, 1, GridUnitType.Auto);


			// Header label for the first note section, stored in a field alongside the other
			// section-A controls so that other members of the page can reach them.
			aLabel = new SDPLabel(0) { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = SDPLabel.Normal(), TextColor = SDPColorMaker.GetWhiteColor(), FontAttributes = FontAttributes.Bold, Text = "Lot Entry/Parking", Padding = new Thickness(App.PageManager.ScreenWidth * (0.02)), Margin = new Thickness(0), HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
			// The negative left margin of 5 pulls this icon toward the small badge placed before
			// it in the same stack.
			SDPLabel cameraImage = new SDPLabel(0) { Text = "\uF030", HeightRequest = 28, WidthRequest = 28, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(-5, 0, 0, 0), FontSize = SDPLabel.Large() };
			cameraImage.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			// A small glyph with negative top and right margins, so it overlaps the corner of the
			// camera icon. Its text is a fixed glyph, and nothing in this method sets a count on
			// it.
			SDPLabel numberOfImages = new SDPLabel(0) { Text = "\uF055", HeightRequest = 14, WidthRequest = 14, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Start, Margin = new Thickness(0, -5, -5, 0), FontSize = SDPLabel.Small() };
			numberOfImages.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			// Badge first, then camera, in a horizontal stack. Together with the margins this puts
			// the badge at the icon's upper left.
			StackLayout imageCountAndIcon = new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { numberOfImages, cameraImage } };


			// Every frame in this section is created with ObjectIdentifierTypes.DriverArtifact and
			// "1". Sections B, C and D pass "2", "3" and "4". The tap handlers wired later are
			// shared by all four sections, and the frames they receive as sender carry those
			// differing values.
			SDPFrame cameraFrame = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "1") { BackgroundColor = SDPColorMaker.GetTransparentColor(), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(5, 0), Margin = new Thickness(0, 0, 5, 0), Content = imageCountAndIcon };

			SDPLabel editImage = new SDPLabel(0) { Text = "\uF303", HeightRequest = 28, WidthRequest = 28, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontSize = SDPLabel.Large() };
			editImage.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			// The edit icon frame uses the same identifier as the camera frame, so both top icons
			// of section A are tagged "1".
			SDPFrame editFrame = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "1") { BackgroundColor = SDPColorMaker.GetTransparentColor(), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(5, 0), Margin = new Thickness(0, 0, 5, 0), Content = editImage };

			// In section A this stack fills its cell and paints the theme blue itself. The B to D
			// stacks use End alignment with no background and rely on their header grid for the
			// color.
			aTopButtonStack = new StackLayout() { BackgroundColor = SDPColorMaker.GetThemeDarkBlue(), Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, IsVisible = true, Children = { cameraFrame, editFrame } };

			// The header is a star column for the title and a fixed 100-unit column for the two
			// icons. The grid is Start-aligned horizontally, so its width comes from its content
			// rather than the frame.
			Grid topGrid_A = new Grid() { BackgroundColor = SDPColorMaker.GetThemeDarkBlue(), VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Padding = new Thickness(0), Margin = new Thickness(0, 0), RowSpacing = 0, ColumnSpacing = 0 };
			topGrid_A.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			topGrid_A.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
			topGrid_A.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			topGrid_A.Children.Add(aLabel, 0, 0);
			topGrid_A.Children.Add(aTopButtonStack, 1, 0);


			// A star column and a fixed 200-unit column. Only cell (1,0) is filled here, so the
			// save/cancel stack sits in the right-hand 200 units, followed by a fixed 10-unit
			// bottom row.
			Grid buttonGrid = new Grid() { BackgroundColor = SDPColorMaker.GetTransparentColor(), HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0, 0, 0, 0), RowSpacing = 0, ColumnSpacing = 10 };
			buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200, GridUnitType.Absolute) });
			buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });


			// FirstOrDefault takes the first artifact of this type, so any further artifacts of
			// the same type are not shown. When none exists, notes is null and the editor starts
			// empty.
			SDPArtifact notes = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.LotEntryParking);
			// The stored note is percent-decoded before display, so "Gate%20B" appears as "Gate
			// B". The editor starts read-only, is capped at 5000 characters, and grows with its
			// text because AutoSize is TextChanges.
			aEditor = new Editor() { Text = Uri.UnescapeDataString(notes?.Note ?? ""), IsReadOnly = true, Placeholder = "No Notes Found", PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(), FontSize = SDPLabel.Normal(), BackgroundColor = SDPColorMaker.GetPickerBGColor(), Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Suggestions), MaxLength = 5000, IsSpellCheckEnabled = false, TextColor = SDPColorMaker.GetBlackColor(), AutoSize = EditorAutoSizeOption.TextChanges, IsTextPredictionEnabled = true };
			// When notes is null the null-conditional makes the date part null, and the text
			// becomes "Last updated:  ET". In that case the editor is empty, so the label takes
			// the same color helper as the white frame behind it and does not stand out. With a
			// note, the date shows as month/day/two-digit year plus 24-hour time.
			aLastUpdatedLabel = new SDPLabel(0) { Margin = new Thickness(0), TextColor = (aEditor.Text != "") ? SDPColorMaker.GetLighterTextColor() : SDPColorMaker.GetWhiteColor(), Text = "Last updated: " + notes?.LastUpdatedDate.ToString("MM/dd/yy HH:mm") + " ET", FontSize = SDPLabel.Small(), HorizontalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, FontAttributes = FontAttributes.Italic };
			// The editor and its timestamp are stacked vertically with 5 units of side padding and
			// 10 units top and bottom.
			StackLayout editStack = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = new Thickness(5, 10), Children = { aEditor, aLastUpdatedLabel } };

			// Margin is Thickness(horizontal, vertical). With ScreenWidth 400 that gives 400 *
			// 0.03 / 2 = 6 on each side and 4 above and below the text.
			SDPLabel cancel = new SDPLabel(0) { Text = "Cancel", Margin = new Thickness(App.PageManager.ScreenWidth * (0.03) / 2, App.PageManager.ScreenWidth * (0.01)), CharacterSpacing = 1.5, TextColor = SDPColorMaker.GetLighterTextColor(), FontSize = SDPLabel.Normal(), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

			SDPFrame cancelFrame = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "1") { HasShadow = false, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetSilverColor(), CornerRadius = 4.0f, HeightRequest = 30, WidthRequest = 90, MinimumWidthRequest = 90, Padding = new Thickness(0),Content=cancel };

			// Save gets a slightly wider horizontal margin than Cancel, 400 * 0.04 / 2 = 8 on each
			// side when ScreenWidth is 400.
			SDPLabel save = new SDPLabel(0) { Text = "Save", Margin = new Thickness(App.PageManager.ScreenWidth * (0.04) / 2, App.PageManager.ScreenWidth * (0.01)), CharacterSpacing = 1.5, TextColor = SDPColorMaker.GetWhiteColor(), FontSize = SDPLabel.Normal(), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

			SDPFrame saveFrame = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "1") { HasShadow = false, BorderColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetThemeDarkBlue(), CornerRadius = 4.0f, HeightRequest = 30, WidthRequest = 90, MinimumWidthRequest = 90, Margin = new Thickness(0, 0, 10, 0), Padding = new Thickness(0), Content=save};

			// Starts hidden. Nothing in this method makes it visible, so Cancel and Save stay off
			// screen until other code changes IsVisible.
			aButtonStack = new StackLayout() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, Orientation = StackOrientation.Horizontal, IsVisible = false, Children = { cancelFrame, saveFrame } };


			// Placed in column 1, so the two buttons sit inside the fixed 200-unit column at the
			// right.
			buttonGrid.Children.Add(aButtonStack, 1, 0);

			// Hidden at first, like the button stack. It sits last in the section stack, below the
			// image strip.
			aLoadingLabel = new SDPLabel(0) { Text = "LOADING...", TextColor = SDPColorMaker.GetThemeDarkBlue(), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0), FontSize = SDPLabel.ExtraLarge(), IsVisible = false };

			// The image row is created empty. This method adds no children to it and keeps it in a
			// field, so it can be filled later.
			_imageList_A = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding=new Thickness(5) };


			// Horizontal-only scrolling with the scroll bar hidden, so a row of images wider than
			// the screen is swiped sideways. FlowDirection keeps left-to-right order regardless of
			// the device's layout direction.
			ScrollView a_ScrollWrap = new ScrollView() { Orientation = ScrollOrientation.Horizontal, BackgroundColor = SDPColorMaker.GetPickerBGColor(), HorizontalScrollBarVisibility = ScrollBarVisibility.Never, FlowDirection = FlowDirection.LeftToRight, Content = _imageList_A };


			// Section B repeats section A's structure, seeded from the first
			// DriverDeliverySuggestion artifact and tagged "2" on its frames.
			SDPArtifact notes_B = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.DriverDeliverySuggestion);
			bLabel = new SDPLabel(0) { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = SDPLabel.Normal(), TextColor = SDPColorMaker.GetWhiteColor(), FontAttributes = FontAttributes.Bold, Text = "Driver Delivery Suggestions", Padding = new Thickness(App.PageManager.ScreenWidth * (0.02)), Margin = new Thickness(0), HorizontalTextAlignment = TextAlignment.Start, };
			SDPLabel cameraImage_B = new SDPLabel(0) { Text = "\uF030", HeightRequest = 28, WidthRequest = 28, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(-5, 0, 0, 0), FontSize = SDPLabel.Large() };
			cameraImage_B.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			SDPLabel numberOfImages_B = new SDPLabel(0) { Text = "\uF055", HeightRequest = 14, WidthRequest = 14, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Start, Margin = new Thickness(0, -5, -5, 0), FontSize = SDPLabel.Small() };
			numberOfImages_B.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			StackLayout imageCountAndIcon_B = new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { numberOfImages_B, cameraImage_B } };

			// Tagged "2", which is the only constructor argument that differs from section A's
			// camera frame.
			SDPFrame cameraFrame_B = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "2") { BackgroundColor = SDPColorMaker.GetTransparentColor(), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(5, 0), Margin = new Thickness(0, 0, 5, 0), Content = imageCountAndIcon_B };

			SDPLabel editImage_B = new SDPLabel(0) { Text = "\uF303", HeightRequest = 28, WidthRequest = 28, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontSize = SDPLabel.Large() };
			editImage_B.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			SDPFrame editFrame_B = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "2") { BackgroundColor = SDPColorMaker.GetTransparentColor(), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(5, 0), Margin = new Thickness(0, 0, 5, 0), Content = editImage_B };

			// Unlike aTopButtonStack, this stack is End-aligned and has no background color of its
			// own.
			bTopButtonStack = new StackLayout() { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, IsVisible = true, Children = { cameraFrame_B, editFrame_B } };


			Grid topGrid_B = new Grid() { BackgroundColor = SDPColorMaker.GetThemeDarkBlue(), VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Padding = new Thickness(0), Margin = new Thickness(0, 0), RowSpacing = 0, ColumnSpacing = 0 };
			topGrid_B.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			topGrid_B.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
			topGrid_B.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			topGrid_B.Children.Add(bLabel, 0, 0);
			topGrid_B.Children.Add(bTopButtonStack, 1, 0);

			Grid buttonGrid_B = new Grid() { BackgroundColor = SDPColorMaker.GetTransparentColor(), HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0, 0, 0, 0), RowSpacing = 0, ColumnSpacing = 10 };
			buttonGrid_B.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			buttonGrid_B.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200, GridUnitType.Absolute) });
			buttonGrid_B.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			buttonGrid_B.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			buttonGrid_B.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });

			// Same decoding, read-only start and 5000-character cap as section A's editor, fed
			// from notes_B.
			bEditor = new Editor() { Text = Uri.UnescapeDataString(notes_B?.Note ?? ""), IsReadOnly = true, Placeholder = "No Notes Found", PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(), FontSize = SDPLabel.Normal(), BackgroundColor = SDPColorMaker.GetPickerBGColor(), Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Suggestions), MaxLength = 5000, IsSpellCheckEnabled = false, TextColor = SDPColorMaker.GetBlackColor(), AutoSize = EditorAutoSizeOption.TextChanges, IsTextPredictionEnabled = true };
			// Follows the same rule as section A: a missing artifact gives "Last updated:  ET" in
			// the background color, and a present one shows its formatted date.
			bLastUpdatedLabel = new SDPLabel(0) { Margin = new Thickness(0), TextColor = (bEditor.Text != "") ? SDPColorMaker.GetLighterTextColor() : SDPColorMaker.GetWhiteColor(), Text = "Last updated: " + notes_B?.LastUpdatedDate.ToString("MM/dd/yy HH:mm") + " ET", FontSize = SDPLabel.Small(), HorizontalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, FontAttributes = FontAttributes.Italic };
			StackLayout editStack_B = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = new Thickness(5, 10), Children = { bEditor, bLastUpdatedLabel } };

			SDPLabel cancel_B = new SDPLabel(0) { Text = "Cancel", Margin = new Thickness(App.PageManager.ScreenWidth * (0.03) / 2, App.PageManager.ScreenWidth * (0.01)), CharacterSpacing = 1.5, TextColor = SDPColorMaker.GetLighterTextColor(), FontSize = SDPLabel.Normal(), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

			SDPFrame cancelFrame_B = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "2") { HasShadow = false, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetSilverColor(), CornerRadius = 4.0f, HeightRequest = 30, WidthRequest = 90, MinimumWidthRequest = 90, Padding = new Thickness(0),Content=cancel_B };
			SDPLabel save_B = new SDPLabel(0) { Text = "Save", Margin = new Thickness(App.PageManager.ScreenWidth * (0.04) / 2, App.PageManager.ScreenWidth * (0.01)), CharacterSpacing = 1.5, TextColor = SDPColorMaker.GetWhiteColor(), FontSize = SDPLabel.Normal(), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
			SDPFrame saveFrame_B = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "2") { HasShadow = false, BorderColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetThemeDarkBlue(), CornerRadius = 4.0f, HeightRequest = 30, WidthRequest = 90, MinimumWidthRequest = 90, Margin = new Thickness(0, 0, 10, 0), Padding = new Thickness(0),Content=save_B };

			// Hidden at first and placed in the right-hand 200-unit column, like section A's
			// button stack.
			bButtonStack = new StackLayout() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, Orientation = StackOrientation.Horizontal, IsVisible = false, Children = { cancelFrame_B, saveFrame_B } };
			buttonGrid_B.Children.Add(bButtonStack, 1, 0);

			bLoadingLabel = new SDPLabel(0) { Text = "LOADING...", TextColor = SDPColorMaker.GetThemeDarkBlue(), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0), FontSize = SDPLabel.ExtraLarge(), IsVisible = false };

			// Section B's image row, also created empty and kept in a field.
			_imageList_B = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5) };

			ScrollView b_ScrollWrap = new ScrollView() { Orientation = ScrollOrientation.Horizontal, BackgroundColor = SDPColorMaker.GetPickerBGColor(), HorizontalScrollBarVisibility = ScrollBarVisibility.Never, FlowDirection = FlowDirection.LeftToRight, Content = _imageList_B };



			// Section C, the safety notes, takes the first Safety artifact. Any further artifacts
			// of that type are not shown.
			SDPArtifact notes_C = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.Safety);

			cLabel = new SDPLabel(0) { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = SDPLabel.Normal(), TextColor = SDPColorMaker.GetWhiteColor(), FontAttributes = FontAttributes.Bold, Text = "Safety", Padding = new Thickness(App.PageManager.ScreenWidth * (0.02)), Margin = new Thickness(0), HorizontalTextAlignment = TextAlignment.Start, };
			SDPLabel cameraImage_C = new SDPLabel(0) { Text = "\uF030", HeightRequest = 28, WidthRequest = 28, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(-5, 0, 0, 0), FontSize = SDPLabel.Large() };
			cameraImage_C.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			SDPLabel numberOfImages_C = new SDPLabel(0) { Text = "\uF055", HeightRequest = 14, WidthRequest = 14, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Start, Margin = new Thickness(0, -5, -5, 0), FontSize = SDPLabel.Small() };
			numberOfImages_C.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			StackLayout imageCountAndIcon_C = new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { numberOfImages_C, cameraImage_C } };

			// Every section-C frame is tagged "3".
			SDPFrame cameraFrame_C = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "3") { BackgroundColor = SDPColorMaker.GetTransparentColor(), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(5, 0), Margin = new Thickness(0, 0, 5, 0), Content = imageCountAndIcon_C };

			SDPLabel editImage_C = new SDPLabel(0) { Text = "\uF303", HeightRequest = 28, WidthRequest = 28, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontSize = SDPLabel.Large() };
			editImage_C.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			SDPFrame editFrame_C = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "3") { BackgroundColor = SDPColorMaker.GetTransparentColor(), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(5, 0), Margin = new Thickness(0, 0, 5, 0), Content = editImage_C };

			cTopButtonStack = new StackLayout() { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, IsVisible = true, Children = { cameraFrame_C, editFrame_C } };


			Grid topGrid_C = new Grid() { BackgroundColor = SDPColorMaker.GetThemeDarkBlue(), VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Padding = new Thickness(0), Margin = new Thickness(0, 0), RowSpacing = 0, ColumnSpacing = 0 };
			topGrid_C.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			topGrid_C.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
			topGrid_C.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			topGrid_C.Children.Add(cLabel, 0, 0);
			topGrid_C.Children.Add(cTopButtonStack, 1, 0);

			Grid buttonGrid_C = new Grid() { BackgroundColor = SDPColorMaker.GetTransparentColor(), HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0, 0, 0, 0), RowSpacing = 0, ColumnSpacing = 10 };
			buttonGrid_C.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			buttonGrid_C.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200, GridUnitType.Absolute) });
			buttonGrid_C.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			buttonGrid_C.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			buttonGrid_C.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10, GridUnitType.Absolute) });

			// Same editor setup as the other sections, fed from notes_C.
			cEditor = new Editor() { Text = Uri.UnescapeDataString(notes_C?.Note ?? ""), IsReadOnly = true, Placeholder = "No Notes Found", PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(), FontSize = SDPLabel.Normal(), BackgroundColor = SDPColorMaker.GetPickerBGColor(),Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Suggestions), MaxLength = 5000, IsSpellCheckEnabled = false, TextColor = SDPColorMaker.GetBlackColor(), AutoSize = EditorAutoSizeOption.TextChanges, IsTextPredictionEnabled = true };
			// Uses the same null and empty rule for the timestamp label as sections A and B.
			cLastUpdatedLabel = new SDPLabel(0) { Margin = new Thickness(0), TextColor = (cEditor.Text != "") ? SDPColorMaker.GetLighterTextColor() : SDPColorMaker.GetWhiteColor(), Text = "Last updated: " + notes_C?.LastUpdatedDate.ToString("MM/dd/yy HH:mm") + " ET", FontSize = SDPLabel.Small(), HorizontalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, FontAttributes = FontAttributes.Italic };
			StackLayout editStack_C = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = new Thickness(5, 10), Children = { cEditor, cLastUpdatedLabel } };

			SDPLabel cancel_C = new SDPLabel(0) { Text = "Cancel", Margin = new Thickness(App.PageManager.ScreenWidth * (0.03) / 2, App.PageManager.ScreenWidth * (0.01)), CharacterSpacing = 1.5, TextColor = SDPColorMaker.GetLighterTextColor(), FontSize = SDPLabel.Normal(), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

			SDPFrame cancelFrame_C = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "3") { HasShadow = false, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetSilverColor(), CornerRadius = 4.0f, HeightRequest = 30, WidthRequest = 90, MinimumWidthRequest = 90, Padding = new Thickness(0),Content=cancel_C };
			SDPLabel save_C = new SDPLabel(0) { Text = "Save", Margin = new Thickness(App.PageManager.ScreenWidth * (0.04) / 2, App.PageManager.ScreenWidth * (0.01)), CharacterSpacing = 1.5, TextColor = SDPColorMaker.GetWhiteColor(), FontSize = SDPLabel.Normal(), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
			SDPFrame saveFrame_C = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "3") { HasShadow = false, BorderColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetThemeDarkBlue(), CornerRadius = 4.0f, HeightRequest = 30, WidthRequest = 90, MinimumWidthRequest = 90, Margin = new Thickness(0, 0, 10, 0), Padding = new Thickness(0),Content = save_C };

			// Cancel and Save for section C, hidden at first.
			cButtonStack = new StackLayout() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, Orientation = StackOrientation.Horizontal, IsVisible = false, Children = { cancelFrame_C, saveFrame_C } };
			buttonGrid_C.Children.Add(cButtonStack, 1, 0);

			cLoadingLabel = new SDPLabel(0) { Text = "LOADING...", TextColor = SDPColorMaker.GetThemeDarkBlue(), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0), FontSize = SDPLabel.ExtraLarge(), IsVisible = false };

			_imageList_C = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5) };

			ScrollView c_ScrollWrap = new ScrollView() { Orientation = ScrollOrientation.Horizontal, BackgroundColor = SDPColorMaker.GetPickerBGColor(), HorizontalScrollBarVisibility = ScrollBarVisibility.Never, FlowDirection = FlowDirection.LeftToRight, Content = _imageList_C };


			// Section D, "Other", takes the first artifact of type Other. It is the last of the
			// four note sections.
			SDPArtifact notes_D = _artifactList.FirstOrDefault(a => a.DriverArtifactTypeId == DriverArtifactTypes.Other);

			dLabel = new SDPLabel(0) { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = SDPLabel.Normal(), TextColor = SDPColorMaker.GetWhiteColor(), FontAttributes = FontAttributes.Bold, Text = "Other", Padding = new Thickness(App.PageManager.ScreenWidth * (0.02)), Margin = new Thickness(0), HorizontalTextAlignment = TextAlignment.Start, };
			SDPLabel cameraImage_D = new SDPLabel(0) { Text = "\uF030", HeightRequest = 28, WidthRequest = 28, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(-5, 0, 0, 0), FontSize = SDPLabel.Large() };
			cameraImage_D.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			SDPLabel numberOfImages_D = new SDPLabel(0) { Text = "\uF055", HeightRequest = 14, WidthRequest = 14, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End, VerticalTextAlignment = TextAlignment.Start, Margin = new Thickness(0, -5, -5, 0), FontSize = SDPLabel.Small() };
			numberOfImages_D.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			StackLayout imageCountAndIcon_D = new StackLayout() { Orientation = StackOrientation.Horizontal, Children = { numberOfImages_D, cameraImage_D } };

			// Every section-D frame is tagged "4".
			SDPFrame cameraFrame_D = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "4") { BackgroundColor = SDPColorMaker.GetTransparentColor(), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(5, 0), Margin = new Thickness(0, 0, 5, 0), Content = imageCountAndIcon_D };

			SDPLabel editImage_D = new SDPLabel(0) { Text = "\uF303", HeightRequest = 28, WidthRequest = 28, TextColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, FontSize = SDPLabel.Large() };
			editImage_D.SetFontAwesomeFont(SDPLabel.FontAwesome.Solid);

			SDPFrame editFrame_D = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "4") { BackgroundColor = SDPColorMaker.GetTransparentColor(), HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Padding = new Thickness(5, 0), Margin = new Thickness(0, 0, 5, 0), Content = editImage_D };

			dTopButtonStack = new StackLayout() { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, IsVisible = true, Children = { cameraFrame_D, editFrame_D } };


			Grid topGrid_D = new Grid() { BackgroundColor = SDPColorMaker.GetThemeDarkBlue(), VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Start, Padding = new Thickness(0), Margin = new Thickness(0, 0), RowSpacing = 0, ColumnSpacing = 0 };
			topGrid_D.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			topGrid_D.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
			topGrid_D.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			topGrid_D.Children.Add(dLabel, 0, 0);
			topGrid_D.Children.Add(dTopButtonStack, 1, 0);

			// Unlike the other button grids, this one has four rows: two Auto rows, a fixed 2-unit
			// row, then another Auto row, where the others end with a fixed 10-unit row.
			Grid buttonGrid_D = new Grid() { BackgroundColor = SDPColorMaker.GetTransparentColor(), HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0, 0, 0, 0), RowSpacing = 0, ColumnSpacing = 10 };
			buttonGrid_D.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			buttonGrid_D.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200, GridUnitType.Absolute) });
			buttonGrid_D.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			buttonGrid_D.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			buttonGrid_D.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Absolute) });
			buttonGrid_D.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

			// Same editor setup as the other sections, fed from notes_D.
			dEditor = new Editor() { Text = Uri.UnescapeDataString(notes_D?.Note ?? ""), IsReadOnly = true, Placeholder = "No Notes Found", PlaceholderColor = SDPColorMaker.GetDefaultEntryPlaceholderColor(), FontSize = SDPLabel.Normal(), BackgroundColor = SDPColorMaker.GetPickerBGColor(), Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence | KeyboardFlags.Suggestions), MaxLength = 5000, IsSpellCheckEnabled = false, TextColor = SDPColorMaker.GetBlackColor(), AutoSize = EditorAutoSizeOption.TextChanges, IsTextPredictionEnabled = true };
			dLastUpdatedLabel = new SDPLabel(0) { Margin = new Thickness(0), TextColor = (dEditor.Text != "") ? SDPColorMaker.GetLighterTextColor() : SDPColorMaker.GetWhiteColor(), Text = "Last updated: " + notes_D?.LastUpdatedDate.ToString("MM/dd/yy HH:mm") + " ET", FontSize = SDPLabel.Small(), HorizontalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End, FontAttributes = FontAttributes.Italic };
			StackLayout editStack_D = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = new Thickness(5, 10), Children = { dEditor, dLastUpdatedLabel } };

			SDPLabel cancel_D = new SDPLabel(0) { Text = "Cancel", Margin = new Thickness(App.PageManager.ScreenWidth * (0.03) / 2, App.PageManager.ScreenWidth * (0.01)), CharacterSpacing = 1.5, TextColor = SDPColorMaker.GetLighterTextColor(), FontSize = SDPLabel.Normal(), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

			SDPFrame cancelFrame_D = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "4") { HasShadow = false, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetSilverColor(), CornerRadius = 4.0f, HeightRequest = 30, WidthRequest = 90, MinimumWidthRequest = 90, Padding = new Thickness(0),Content=cancel_D };
			SDPLabel save_D = new SDPLabel(0) { Text = "Save", Margin = new Thickness(App.PageManager.ScreenWidth * (0.04) / 2, App.PageManager.ScreenWidth * (0.01)), CharacterSpacing = 1.5, TextColor = SDPColorMaker.GetWhiteColor(), FontSize = SDPLabel.Normal(), FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
			SDPFrame saveFrame_D = new SDPFrame(0, ObjectIdentifierTypes.DriverArtifact, "4") { HasShadow = false, BorderColor = SDPColorMaker.GetWhiteColor(), HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetThemeDarkBlue(), CornerRadius = 4.0f, HeightRequest = 30, WidthRequest = 90, MinimumWidthRequest = 90, Margin = new Thickness(0, 0, 10, 0), Padding = new Thickness(0),Content=save_D };

			// Cancel and Save for the last section, hidden at first.
			dButtonStack = new StackLayout() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.End, Orientation = StackOrientation.Horizontal, IsVisible = false, Children = { cancelFrame_D, saveFrame_D } };
			buttonGrid_D.Children.Add(dButtonStack, 1, 0);


			_imageList_D = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5) };

			dLoadingLabel = new SDPLabel(0) { Text = "LOADING...", TextColor = SDPColorMaker.GetThemeDarkBlue(), HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0), FontSize = SDPLabel.ExtraLarge(), IsVisible = false };

			ScrollView d_ScrollWrap = new ScrollView() { Orientation = ScrollOrientation.Horizontal, BackgroundColor = SDPColorMaker.GetPickerBGColor(), HorizontalScrollBarVisibility = ScrollBarVisibility.Never, FlowDirection = FlowDirection.LeftToRight, Content = _imageList_D };


			// Each section stacks, top to bottom: header, editor with timestamp, button row, image
			// strip, loading label. Section A adds a 10-unit bottom margin to separate it from
			// section B.
			aStack = new StackLayout() { Margin = new Thickness(0, 0, 0, 10), Children = { topGrid_A, editStack, buttonGrid, a_ScrollWrap, aLoadingLabel } };
			bStack = new StackLayout() { Children = { topGrid_B, editStack_B, buttonGrid_B, b_ScrollWrap, bLoadingLabel } };
			cStack = new StackLayout() { Children = { topGrid_C, editStack_C, buttonGrid_C, c_ScrollWrap, cLoadingLabel } };
			// Start-aligned with 10 units of bottom padding, where section A uses a bottom margin.
			dStack = new StackLayout() { VerticalOptions = LayoutOptions.Start, Padding = new Thickness(0, 0, 0, 10), Children = { topGrid_D, editStack_D, buttonGrid_D, d_ScrollWrap, dLoadingLabel } };

			// Each camera frame gets its own recognizer, but all four forward to
			// CameraFrame_Tapped. The section is told apart through the sender, which is the
			// tapped frame.
			var aTapGestureRecognizer = new TapGestureRecognizer(); aTapGestureRecognizer.Tapped += (sender, e) => { CameraFrame_Tapped(sender, e); }; cameraFrame.GestureRecognizers.Add(aTapGestureRecognizer);
			var bTapGestureRecognizer = new TapGestureRecognizer(); bTapGestureRecognizer.Tapped += (sender, e) => { CameraFrame_Tapped(sender, e); }; cameraFrame_B.GestureRecognizers.Add(bTapGestureRecognizer);
			var cTapGestureRecognizer = new TapGestureRecognizer(); cTapGestureRecognizer.Tapped += (sender, e) => { CameraFrame_Tapped(sender, e); }; cameraFrame_C.GestureRecognizers.Add(cTapGestureRecognizer);
			var dTapGestureRecognizer = new TapGestureRecognizer(); dTapGestureRecognizer.Tapped += (sender, e) => { CameraFrame_Tapped(sender, e); }; cameraFrame_D.GestureRecognizers.Add(dTapGestureRecognizer);

			// The four edit icons share EditFrame_Tapped in the same way, with the frame passed as
			// sender.
			var paTapGestureRecognizer = new TapGestureRecognizer(); paTapGestureRecognizer.Tapped += (sender, e) => { EditFrame_Tapped(sender, e); }; editFrame.GestureRecognizers.Add(paTapGestureRecognizer);
			var pbTapGestureRecognizer = new TapGestureRecognizer(); pbTapGestureRecognizer.Tapped += (sender, e) => { EditFrame_Tapped(sender, e); }; editFrame_B.GestureRecognizers.Add(pbTapGestureRecognizer);
			var pcTapGestureRecognizer = new TapGestureRecognizer(); pcTapGestureRecognizer.Tapped += (sender, e) => { EditFrame_Tapped(sender, e); }; editFrame_C.GestureRecognizers.Add(pcTapGestureRecognizer);
			var pdTapGestureRecognizer = new TapGestureRecognizer(); pdTapGestureRecognizer.Tapped += (sender, e) => { EditFrame_Tapped(sender, e); }; editFrame_D.GestureRecognizers.Add(pdTapGestureRecognizer);

			// All four Cancel frames route to CancelFrame_Tapped.
			var caTapGestureRecognizer = new TapGestureRecognizer(); caTapGestureRecognizer.Tapped += (sender, e) => { CancelFrame_Tapped(sender, e); }; cancelFrame.GestureRecognizers.Add(caTapGestureRecognizer);
			var cbTapGestureRecognizer = new TapGestureRecognizer(); cbTapGestureRecognizer.Tapped += (sender, e) => { CancelFrame_Tapped(sender, e); }; cancelFrame_B.GestureRecognizers.Add(cbTapGestureRecognizer);
			var ccTapGestureRecognizer = new TapGestureRecognizer(); ccTapGestureRecognizer.Tapped += (sender, e) => { CancelFrame_Tapped(sender, e); }; cancelFrame_C.GestureRecognizers.Add(ccTapGestureRecognizer);
			var cdTapGestureRecognizer = new TapGestureRecognizer(); cdTapGestureRecognizer.Tapped += (sender, e) => { CancelFrame_Tapped(sender, e); }; cancelFrame_D.GestureRecognizers.Add(cdTapGestureRecognizer);

			// All four Save frames route to SaveFrame_Tapped, with the tapped frame as sender.
			var saTapGestureRecognizer = new TapGestureRecognizer(); saTapGestureRecognizer.Tapped += (sender, e) => { SaveFrame_Tapped(sender, e); }; saveFrame.GestureRecognizers.Add(saTapGestureRecognizer);
			var sbTapGestureRecognizer = new TapGestureRecognizer(); sbTapGestureRecognizer.Tapped += (sender, e) => { SaveFrame_Tapped(sender, e); }; saveFrame_B.GestureRecognizers.Add(sbTapGestureRecognizer);
			var scTapGestureRecognizer = new TapGestureRecognizer(); scTapGestureRecognizer.Tapped += (sender, e) => { SaveFrame_Tapped(sender, e); }; saveFrame_C.GestureRecognizers.Add(scTapGestureRecognizer);
			var sdTapGestureRecognizer = new TapGestureRecognizer(); sdTapGestureRecognizer.Tapped += (sender, e) => { SaveFrame_Tapped(sender, e); }; saveFrame_D.GestureRecognizers.Add(sdTapGestureRecognizer);




			// Each section is boxed in a flat white frame with no padding, shadow or corner
			// radius, so the sections line up with the rows above them. ObjectIdentifierTypes.None
			// and an empty string mark these wrappers apart from the tagged section frames.
			SDPFrame detailsFrame = new SDPFrame(0, ObjectIdentifierTypes.None, "") { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetWhiteColor(), Padding = new Thickness(0), Content = aStack, HasShadow = false, CornerRadius = 0 };
			SDPFrame detailsFrame_B = new SDPFrame(0, ObjectIdentifierTypes.None, "") { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetWhiteColor(), Padding = new Thickness(0), Content = bStack, HasShadow = false, CornerRadius = 0 };
			SDPFrame detailsFrame_C = new SDPFrame(0, ObjectIdentifierTypes.None, "") { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetWhiteColor(), Padding = new Thickness(0), Content = cStack, HasShadow = false, CornerRadius = 0 };
			SDPFrame detailsFrame_D = new SDPFrame(0, ObjectIdentifierTypes.None, "") { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = SDPColorMaker.GetWhiteColor(), Padding = new Thickness(0), Content = dStack, HasShadow = false, CornerRadius = 0 };

			// The four note sections follow the cases table in A, B, C, D order.
			_contentGrid.AddRowAndView(detailsFrame, 1, GridUnitType.Auto);
			_contentGrid.AddRowAndView(detailsFrame_B, 1, GridUnitType.Auto);
			_contentGrid.AddRowAndView(detailsFrame_C, 1, GridUnitType.Auto);
			_contentGrid.AddRowAndView(detailsFrame_D, 1, GridUnitType.Auto);
			     
			// Padding and vertical margin are both 3% of screen width, so ScreenWidth 400 gives 12
			// around the content and 12 above and below the frame. Transparent background and
			// border let bodyGrid's grey show around the white content grid.
			SDPFrame masterFrame = new SDPFrame(0, ObjectIdentifierTypes.None, "")
			{ 
				VerticalOptions = LayoutOptions.Start, 
				HorizontalOptions = LayoutOptions.FillAndExpand, 
				BackgroundColor = SDPColorMaker.GetTransparentColor(), 
				Padding = new Thickness(App.PageManager.ScreenWidth * (0.03)), 
				Margin = new Thickness(0,App.PageManager.ScreenWidth * (0.03)), 
				HasShadow = false,
				BorderColor=SDPColorMaker.GetTransparentColor(),
				CornerRadius=0,
			};
			// The content grid is assigned after the frame is built. Later AddRowAndView calls on
			// _contentGrid, such as the driver-comments rows, still land inside this frame because
			// it holds the same grid instance.
			masterFrame.Content = _contentGrid;
			// Stamped once with the device's local time when the body is built, for example "Last
			// refreshed" followed by month/day/two-digit year and 24-hour time.
			SDPLabel refreshedText = new SDPLabel(0) { Margin = new Thickness(0, 5, 0, (App.PageManager.ScreenWidth * (0.03))), Padding = new Thickness(0, 5), BackgroundColor = SDPColorMaker.GetTransparentColor(), TextColor = SDPColorMaker.GetDarkGreyColor(), Text = "Last refreshed " + DateTime.Now.ToString("MM/dd/yy HH:mm"), FontSize = SDPLabel.Small(), HorizontalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.CenterAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand,FontAttributes=FontAttributes.None};
			
			// Extra bottom padding for the scroll content, a fraction of screen height that
			// depends on the platform.
			double tempSpacing = 0;
			if (Device.RuntimePlatform == Device.Android)
			{
				// On Android a third of screen height is used, so ScreenHeight 900 gives 300 units
				// of padding.
				tempSpacing = App.PageManager.ScreenHeight / 3;
			}
			else
			{
				// On every other platform a fifth is used, so ScreenHeight 900 gives 180.
				tempSpacing = App.PageManager.ScreenHeight / 5;
			}

			// The tempSpacing bottom padding lets the last section and the refresh stamp scroll
			// well above the bottom edge instead of stopping at it.
			StackLayout refreshStackWrap = new StackLayout() { Padding = new Thickness(0, 0, 0, tempSpacing), VerticalOptions = LayoutOptions.Start, Children = { masterFrame, refreshedText } };

			// Only vertical scrolling is set up here. The image strips inside scroll sideways on
			// their own.
			ScrollView masterScroll = new ScrollView() { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0), Margin = new Thickness(0), BackgroundColor = SDPColorMaker.GetTransparentColor(), Content = refreshStackWrap };

			// Pull-to-refresh wraps the whole scroll view, so the gesture is available from
			// anywhere on the body.
			_refreshView = new PullToRefreshLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Content = masterScroll,
				RefreshColor = SDPColorMaker.GetThemeDarkBlue(),
				IsPullToRefreshEnabled = true
			};

			// The command only flips IsRefreshing to true when it is false, so repeated pulls
			// during a refresh do not set it again. Reacting to the change is left to
			// RefreshView_PropertyChanged, which is subscribed on the same line as this
			// statement's end.
			_refreshView.RefreshCommand = new Command
				   (
					   () =>
					   {
						   if (_refreshView.IsRefreshing == false)
						   {
							   _refreshView.IsRefreshing = true;
						   }
					   }); _refreshView.PropertyChanged += (sender, e) => { RefreshView_PropertyChanged(sender, e); };


			// The driver-comment block is only built when _driverCommentsVisible is set. Otherwise
			// the method goes straight to attaching the body.
			if (_driverCommentsVisible)
			{
				BoxView topHorizontalBorder = new BoxView()
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					BackgroundColor = SDPColorMaker.GetBlackColor()
				};
				// The black border row is added before the lookup, so it appears even if no
				// comments come back.
				_contentGrid.AddRowAndView(topHorizontalBorder, 1, GridUnitType.Absolute);
				// The lookup uses _billTo and _shipTo. The page stays without its body while this
				// await is pending, because bodyGrid is attached only after it.
				List<SDPDriverComment> driverComments = await GetCustomerDriverCommentsByBillToShipTo(_billTo, _shipTo);
				// CreateScrollviewContent runs only when at least one comment was returned. An
				// empty list leaves just the border row added above.
				if (driverComments.Any())
				{
					CreateScrollviewContent(driverComments);
				}
			}
            // The refresh view fills bodyGrid's single cell at column 0, row 0.
            bodyGrid.Children.Add(_refreshView,0,0);
			// The body goes into row 1 of _mainGrid. This is the last step, so the page shows the
			// body only once everything above, including any comment fetch, has finished.
			_mainGrid.Children.Add(bodyGrid, 0, 1);
		}
	}
}
