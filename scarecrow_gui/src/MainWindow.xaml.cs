/*
 * Runs the app's main window, where a NavigationView whose menu item Tags hold page type names
 * drives the Frame named ContentFrame. Clicks and selection changes resolve the Tag with
 * Type.GetType and hand the type to NavView_Navigate, which skips null types and the page already
 * shown. After every navigation On_Navigated feeds the result back, enabling the back button and
 * selecting the matching menu item. A menu item tagged "exit" instead asks for confirmation, tells
 * the background agent to exit over Ipc_handler and kills the process.
 */
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace scarecrow_gui
{
    public sealed partial class MainWindow : Window
    {

        public MainWindow()
        {
            this.InitializeComponent();

            try
            {
                // A failure here is only traced, so construction of the window continues.
                this.AppWindow.Resize(new Windows.Graphics.SizeInt32 { Width = 1700, Height = 1500 });
            }
            catch (Exception ex) { Trace.WriteLine("Error resizing window: " + ex.Message); }
            
        }

        private double NavViewCompactModeThresholdWidth { get { return NavView.CompactModeThresholdWidth; } }

        void ContentFrame_NavigationFailed(object sender, Microsoft.UI.Xaml.Navigation.NavigationFailedEventArgs e)
        {
            // Any failed frame navigation becomes an unhandled exception that names the page type.
            throw new Exception("Failed to load Page " + e.SourcePageType.FullName);
        }

        private void NavView_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed before the first navigation so On_Navigated also runs for the start page
            // and sets the back button and selection.
            ContentFrame.Navigated += On_Navigated;
            // Selecting the first item may itself raise SelectionChanged and navigate by that
            // item's Tag; the explicit call below then navigates only if the frame is not already
            // on home_page.
            NavView.SelectedItem = NavView.MenuItems[0];
            NavView_Navigate(typeof(home_page), new EntranceNavigationTransitionInfo());
        }
        private async void DisplayConfirmExit()
        {
            ContentDialog confirmationDialog = new ContentDialog();
            confirmationDialog.Title = "Shutdown Scarecrow";
            confirmationDialog.Content = "This action halts the background scarecrow agent, and completly shuts it down. Continue?";
            confirmationDialog.PrimaryButtonText = "Yes";
            confirmationDialog.CloseButtonText = "No";

            // A ContentDialog in a desktop WinUI window must be given a XamlRoot to know where to
            // appear, so it is borrowed from the navigation view.
            if (Windows.Foundation.Metadata.ApiInformation.IsApiContractPresent("Windows.Foundation.UniversalApiContract", 8))
            {
                confirmationDialog.XamlRoot = this.NavView.XamlRoot;
            }

            ContentDialogResult result = await confirmationDialog.ShowAsync();


            if (result == ContentDialogResult.Primary)
            {
                System.Diagnostics.Trace.WriteLine("Sending agent exit command, and closing");
                // Awaited so the exit command is sent before Kill ends this process at once.
                await Ipc_handler.send_exit();
                Process.GetCurrentProcess().Kill();
            }

        }



        private void NavView_ItemInvoked(NavigationView sender, NavigationViewItemInvokedEventArgs args)
        {
            if (args.IsSettingsInvoked == true)
            {
                NavView_Navigate(typeof(settings_page), args.RecommendedNavigationTransitionInfo);
            }
            else if (args.InvokedItemContainer != null)
            {

                // DisplayConfirmExit is async void, so it returns at its first await and execution
                // falls through; unless a type named exit exists, Type.GetType returns null below
                // and NavView_Navigate ignores it.
                if (args.InvokedItemContainer.Tag.ToString() == "exit")
                {
                    DisplayConfirmExit();
                }
                // The Tag must be a namespace-qualified type name such as scarecrow_gui.home_page;
                // a name that resolves to nothing gives null, which NavView_Navigate ignores.
                var navPageType = Type.GetType(args.InvokedItemContainer.Tag.ToString());
                NavView_Navigate(navPageType, args.RecommendedNavigationTransitionInfo);

            }
        }

        private void NavView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
        {
            if (args.IsSettingsSelected == true)
            {
                NavView_Navigate(typeof(settings_page), args.RecommendedNavigationTransitionInfo);




            }
            else if (args.SelectedItemContainer != null)
            {
                var navPageType = Type.GetType(args.SelectedItemContainer.Tag.ToString());
                NavView_Navigate(navPageType, args.RecommendedNavigationTransitionInfo);

            }
        }

        private void NavView_Navigate(
            Type navPageType,
            NavigationTransitionInfo transitionInfo)
        {

            // Navigating only when the type differs keeps a reselection of the current item from
            // pushing a duplicate entry onto the back stack.
            Type preNavPageType = ContentFrame.CurrentSourcePageType;

            if (navPageType is not null && !Type.Equals(preNavPageType, navPageType))
            {
                

                ContentFrame.Navigate(navPageType, null, transitionInfo);

            }
        }

        private void NavView_BackRequested(NavigationView sender,
                                     NavigationViewBackRequestedEventArgs args) => TryGoBack();

        private bool TryGoBack()
        {
            // Returns false when the back stack is empty; the back handler ignores the result.
            if (!ContentFrame.CanGoBack)
                return false;

            // Don't go back if the nav pane is overlaying the content
            if (NavView.IsPaneOpen &&
                (NavView.DisplayMode == NavigationViewDisplayMode.Compact ||
                 NavView.DisplayMode == NavigationViewDisplayMode.Minimal))
                return false;

            // GoBack raises Navigated, so On_Navigated resyncs the selected item and the back
            // button.
            ContentFrame.GoBack();
            return true;
        }


        private void On_Navigated(object sender, Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            


            // The back button is enabled only while the frame's back stack is non-empty.
            NavView.IsBackEnabled = ContentFrame.CanGoBack;

	        if (ContentFrame.SourcePageType == typeof(settings_page))
	        {
		        // The settings page has no menu item of its own: it is the navigation view's
		        // settings item.
		        NavView.SelectedItem = NavView.SettingsItem;
	        }
	        else if (ContentFrame.SourcePageType != null)
	        {
		        // Every other page reached through the frame needs a menu item whose Tag equals its
		        // full type name. Otherwise First throws InvalidOperationException.
		        NavView.SelectedItem = NavView.MenuItems.OfType<NavigationViewItem>().First(i => i.Tag.Equals(ContentFrame.SourcePageType.FullName));
                
            }
        }
    }
}
