/*
 * Hosts several content views as tabs above a bottom tab bar and shows one at a time.
 * AssignTabsAndBuildUI takes tuples of a view and two tab item arguments, builds one SDPTabItem
 * per view, attaches each view with its index and selects tab 0. BottomTabs and PageItems stay
 * aligned by that index. Taps switch the visible view and raise per-tab handlers, and badge calls
 * from the views are bounds-checked here.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using evlabex._CustomViewElements;
using evlabex._Helpers;
using evlabex._Models;
using evlabex._Logic;
using evlabex._Scenes.Common;
using Xamarin.Essentials;

namespace evlabex._Scenes.Common
{
	public class SDPTabbedView : SDPContentPage
	{
		List<SDPTabItem> BottomTabs = new List<SDPTabItem>();
		List<System.Tuple<SDPTabbedContentView, string, string>> PageItems ;
		SDPGrid BottomTabGrid;

		public static int BottomGridHeight = 49;
		/// <summary>
		/// Static, so one value is shared by every SDPTabbedView; DidSelectTabAtIndex writes it
		/// even when the index is rejected.
		/// </summary>
		static int CurrentIndex = 0;

		/// <summary>
		/// Raised after a tap selects tab 0; Push7, Push13 and Push14 follow tabs 1, 3 and 4, and
		/// taps on other tabs raise none.
		/// </summary>
		public System.EventHandler Push0EventHandler { get; set; }

		public System.EventHandler Push7EventHandler { get; set; }

		public System.EventHandler Push13EventHandler { get; set; }

		public System.EventHandler Push14EventHandler { get; set; }

        public System.Windows.Input.ICommand ToolTipCommand
        {
            get;
        }

        public SDPTabbedView ()
		{
			
			NavigationPage.SetHasNavigationBar (this, false);

            this.SetTopInsetAreaBackgroundColor(SDPColorMaker.GetThemeDarkBlue());
            this.SetBottomInsetAreaBackgroundColor(SDPColorMaker.GetWhiteColor());
		}

        /// <summary>
        /// Call once, before the page appears; a second call appends another set of items to
        /// BottomTabs. The raises put the insets and then the tab bar above the newly added pages,
        /// with the tab bar on top.
        /// </summary>
        public void AssignTabsAndBuildUI(List<System.Tuple<SDPTabbedContentView, string, string>> pageItems)
        {
            PageItems = pageItems;
            CreateUI();
            MainLayout.RaiseChild(BottomInset);
            MainLayout.RaiseChild(TopInset);
            MainLayout.RaiseChild(BottomTabGrid);
        }

        protected override void OnAppearing(){
            base.OnAppearing();
            // Re-running PrepareToBeActiveTab lets the current tab refresh each time the page
            // comes back into view, and not only on tab switches.
            App.PageManager.CurrentBackButtonBehavior = BackButtonBehavior.CloseApp;
            for (int i = 0; i < BottomTabs.Count; i++){
                if (BottomTabs[i].IsActive){
                    PageItems[i].Item1.PrepareToBeActiveTab();
                }
            }

            ReactToPushResponse();
        }

        public void ReactToPushResponse(){
            // Only a pending push with a positive RouteId switches to tab 0.
            if (App.PushNotificationManager.ShouldRespondToPush && App.PushNotificationManager.RouteId > 0)
            {
                DidSelectTabAtIndex(0);
            }
        }

        void CreateUI()
		{
			
			BuildBottomTabBar ();

			//place each page into the screen hidden
			for (int i = 0; i < PageItems.Count; i++) {
                // Each page sits below the top inset and stops at the tab bar. With Height 800,
                // top inset 44 and bottom inset 34, it is 800 - (49 + 44 + 34) = 673 high and ends
                // at 717, where BottomTabGrid begins (800 - (34 + 49)).
                PageItems[i].Item1.SetParentTabbedView(this, i);
                MainLayout.Children.Add(PageItems[i].Item1, null, Constraint.RelativeToParent((p) =>
                   {
                       return App.PageManager.SafeAreaInsets.Top;
                   }), Constraint.RelativeToParent((p) =>
               { return Width; }),
				Constraint.RelativeToParent((p) =>
					{
						return Height - (BottomGridHeight + App.PageManager.SafeAreaInsets.Top + App.PageManager.SafeAreaInsets.Bottom);
					}));
			}

			// Shows the first page and hides every other.
			DidSelectTabAtIndex (0);

		}

		void BuildBottomTabBar()
		{
			BottomTabGrid = new SDPGrid (0) {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				ColumnSpacing = 0,
				RowSpacing = 0,
				BackgroundColor = SDPColorMaker.GetTransparentColor(),
				Padding = new Thickness(0),
				Margin = new Thickness(0),
			};

			BottomTabGrid.RowDefinitions.Add (new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)});

			for (int i = 0; i < PageItems.Count; i++) {
                var tabItem = new SDPTabItem(i, PageItems[i].Item2, PageItems[i].Item3, 0);
                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
				// Uses tabItem.Index rather than i because every closure shares the one loop
				// variable, which would read PageItems.Count by tap time, while tabItem is a new
				// variable on each pass.
				tapGesture.Tapped += (sender, e) => {
					this.DidSelectTabAtIndex (tabItem.Index);
					
                    switch (tabItem.Index){
                        case 0:
                            Push0EventHandler?.Invoke(this, e);
                            break;
                        case 1:
                            Push7EventHandler?.Invoke(this, e);
                            break;
                        case 3:
                            Push13EventHandler?.Invoke(this, e);
                            break;
                        case 4:
                            Push14EventHandler?.Invoke(this, e);
                            break;
                    }
				};
                tabItem.GestureRecognizers.Add(tapGesture);

                tabItem.SetBadgeNumber(PageItems[i].Item1.InitialBadgeCount);

                BottomTabs.Add(tabItem);
                // One star column per tab, so the tabs split the width equally.
                BottomTabGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				BottomTabGrid.Children.Add(tabItem, i, 0);
			}

            MainLayout.Children.Add(BottomTabGrid, null, Constraint.RelativeToParent((p) =>
                {return p.Height - (App.PageManager.SafeAreaInsets.Bottom + BottomGridHeight); }),
			Constraint.RelativeToParent((p) =>
				{ return p.Width; }),
			Constraint.RelativeToParent((p) =>
				{ return BottomGridHeight; }));
		}

		/// <summary>
		/// An index at or past PageItems.Count changes only CurrentIndex. A negative index matches
		/// no page, so every page is hidden and every tab deselected.
		/// </summary>
		public void DidSelectTabAtIndex(int Index)
		{
			CurrentIndex = Index;
			if (PageItems.Count <= Index) {
				return;
			}

			for (int i = 0; i < PageItems.Count; i++) {
                if (i == Index){
                    PageItems[i].Item1.IsVisible = true;
                    PageItems[i].Item1.PrepareToBeActiveTab();
                }else{
                    PageItems[i].Item1.IsVisible = false;
                    PageItems[i].Item1.PrepareToBeInactiveTab();
                }

				BottomTabs[i].MakeSelected(i == Index);
			}

		}

        public void SetBadgeNumber(int TabIndex, int BadgeNumber)
        {
            // Out-of-range indexes are ignored here and in the three methods below.
            if(TabIndex < BottomTabs.Count && TabIndex >= 0){
                BottomTabs[TabIndex].SetBadgeNumber(BadgeNumber);
            }
        }

        public void DecrementBadgeNumber(int TabIndex)
        {
            if (TabIndex < BottomTabs.Count && TabIndex >= 0)
            {
                BottomTabs[TabIndex].DecrementBadgeNumber();
            }
        }

        public void IncrementBadgeNumber(int TabIndex)
        {
            if (TabIndex < BottomTabs.Count && TabIndex >= 0)
            {
                BottomTabs[TabIndex].IncrementBadgeNumber();
            }
        }

        public void ClearBadgeNumber(int TabIndex)
        {
            if (TabIndex < BottomTabs.Count && TabIndex >= 0)
            {
                BottomTabs[TabIndex].ClearBadgeNumber();
            }
        }
	}
}
