/*
 * Shows a modal form with up to three text entries and an optional picker, and returns what the
 * user entered. InputBox builds the page, pushes it modally and returns a task that completes only
 * when OK passes validation or Cancel is tapped. Each button handler pops the page first and then
 * completes the task with a four-slot array. Callers await that task, while InputBoxNative awaits
 * it itself, keeps the array in a static field and then calls Menu.GoBack.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;

namespace Local
{
    public class Input
    {
        /// <summary>
        /// Holds the array InputBoxNative last received: the three entry texts and the picker
        /// index, or four nulls after Cancel. It is cleared before each dialog, so it stays null
        /// while one is open.
        /// </summary>
        static string[] Return;

        /// <summary>
        /// As an async void method it returns to its caller at the first await, so the caller can't
        /// await it and must read Return later. No subtitle is shown, and Menu.GoBack runs only
        /// after the dialog has closed, whichever button closed it.
        /// </summary>
        public static async void InputBoxNative(INavigation Navigation, string Title, string Placeholder0, string Text0, bool Required0, string Placeholder1, string Text1, bool Required1, string Placeholder2, string Text2, bool Required2, string PickerTitle, int PickerIndex, bool Required3, List<string> PickerList, Color Color)
        {
            Return = null;

            Return = await InputBox(Navigation, Title, "", Placeholder0, Text0, Required0, Placeholder1, Text1, Required1, Placeholder2, Text2, Required2, PickerTitle, PickerIndex, Required3, PickerList, Color);

            Menu.GoBack();
        }

        /// <summary>
        /// Builds a new page on every call and returns the task at once. An empty placeholder hides
        /// its entry and an empty PickerTitle leaves out the picker, but the Text values of hidden
        /// entries are still returned.
        /// </summary>
        public static Task<string[]> InputBox(INavigation Navigation, string Title, string Subtitle, 
                                       string Placeholder0, string Text0, bool Required0, 
                                       string Placeholder1, string Text1, bool Required1,
                                       string Placeholder2, string Text2, bool Required2,
                                       string PickerTitle, int PickerIndex, bool Required3, List<string> PickerList, Color Color)
        {
            // Both button handlers share this array: slots 0 to 2 take the entry texts and slot 3
            // the picker's selected index as a string. Slot 3 stays null when no picker is shown.
            string[] Result = new string[4];

            PickerB Picker0 = null;
            // Set by the first OK or Cancel, so a second tap before the page has closed does nothing.
            bool CloseF = false;

            // CloseF ensures that only one button handler ever completes this source; the returned
            // Task finishes when it does.
            TaskCompletionSource<string[]> Tcs0 = new TaskCompletionSource<string[]>();

            Image ImageTitle = new Image
            {
                Source = App.Icon,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 40,
                WidthRequest = 40,
                Margin = new Thickness(0, 2, 0, 2)
            };

            Label Label0 = new Label
            {
                Text = Title,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("000000"),
                HeightRequest = 25,
                Margin = new Thickness(0, 0, 0, 0)
            };

            // The -30 side margins cancel the 30-unit side margin of StackLayout0, so this line
            // reaches both edges of the page while the other separators stay inside the margin.
            BoxView HorizontalLine1 = new BoxView
            {
                BackgroundColor = Color.FromHex("#e0e0e0"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(-30, 0, -30, 0)
            };

            Label Label1 = new Label
            {
                Text = Subtitle,
                FontSize = 16,
                TextColor = Color.FromHex("404040"),
                Margin = new Thickness(0, 20, 0, 0)
            };

            Label Label2 = new Label
            {
                Text = Title,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("404040"),
                Margin = new Thickness(0, 20, 0, 20)
            };

            EntryB InputEntry0 = new EntryB
            {
                Text = Text0,
                Placeholder = Placeholder0,
                Margin = new Thickness(0, 10, 0, 0)
            };

            EntryB InputEntry1 = new EntryB
            {
                Text = Text1,
                Placeholder = Placeholder1,
                Margin = new Thickness(0, 10, 0, 0)
            };

            EntryB InputEntry2 = new EntryB
            {
                Text = Text2,
                Placeholder = Placeholder2,
                Margin = new Thickness(0, 10, 0, 0)
            };

            Label MessageLabel = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("808080"),
                Margin = new Thickness(0, 0, 0, 0)
            };

            if (PickerTitle != "")
            {
                // A PickerIndex of -1 starts with no item selected, which a Required3 check then
                // rejects until the user picks one.
                Picker0 = new PickerB
                {
                    Title = PickerTitle,
                    SelectedIndex = PickerIndex,
                    Margin = new Thickness(0, 10, 0, 0)
                };

                Picker0.ItemsSource = PickerList;
            }

            Button BtnSave = new Button
            {
                Text = "OK",
                TextColor = Color.FromHex("ffffff"),
                HeightRequest = 50,
                BackgroundColor = Color,
                Margin = new Thickness(0, 50, 0, 0),
                FontSize = 16
            };

            // Checks run in the order entry 0, 1, 2, then picker, and stop at the first missing
            // value, leaving the page open. For example, with Required1 set and entry 1 empty,
            // MessageLabel shows "Missing " plus Placeholder1.
            BtnSave.Clicked += async (s, e) =>
            {
                if (CloseF) return;
                if (Required0)
                {
                    if (InputEntry0.Text == "")
                    {
                        MessageLabel.Text = "Missing " + Placeholder0;
                        return;
                    }
                }

                if (Required1)
                {
                    if (InputEntry1.Text == "")
                    {
                        MessageLabel.Text = "Missing " + Placeholder1;
                        return;
                    }
                }

                if (Required2)
                {
                    if (InputEntry2.Text == "")
                    {
                        MessageLabel.Text = "Missing " + Placeholder2;
                        return;
                    }
                }

                if (Required3)
                {
                    // This check needs Picker0, which exists only when PickerTitle is non-empty.
                    if (Picker0.SelectedIndex == -1)
                    {
                        MessageLabel.Text = "Missing " + PickerTitle;
                        return;
                    }
                }

                // Set only after validation passes, so a rejected OK leaves both buttons usable.
                CloseF = true;
                Result[0] = InputEntry0.Text;
                Result[1] = InputEntry1.Text;
                Result[2] = InputEntry2.Text;
                if (PickerTitle != "")
                {
                    // Stored as text, so picking the third item gives "2"; Purchase.PurchaseInput
                    // switches on this string.
                    Result[3] = Picker0.SelectedIndex.ToString();
                }

                // Popping comes before completing the task, so an awaiting caller resumes with the
                // modal already gone and can navigate at once.
                await Navigation.PopModalAsync();

                Tcs0.SetResult(Result);
            };

            Button BtnCancel = new Button
            {
                Text = "Cancel",
                HeightRequest = 50,
                TextColor = Color.FromHex("#a0a0a0"),
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, 15, 0, 15),
                FontSize = 15,
            };

            BtnCancel.Clicked += async (s, e) =>
            {
                if (CloseF) return;
                CloseF = true;
                // Cancel skips validation and returns four nulls, which callers read as
                // cancellation.
                Result[0] = null;
                Result[1] = null;
                Result[2] = null;
                Result[3] = null;

                await Navigation.PopModalAsync();

                Tcs0.SetResult(Result);
            };

            StackLayout ButtonStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    BtnSave,
                    BtnCancel
                }
            };

            // The fixed header comes first; the shown entries, the picker, the buttons and
            // MessageLabel are appended below in that order, so the message appears under the
            // buttons.
            StackLayout StackLayout0 = new StackLayout
            {
                Margin = new Thickness(30, 5, 30, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                   ImageTitle,
                    Label0,
                    HorizontalLine1,
                    Label1
                }
            };

            if (Placeholder0 != "")
            {
                StackLayout0.Children.Add(InputEntry0);
                StackLayout0.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromHex("#e0e0e0"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End
                });
            }
            if (Placeholder1 != "")
            {
                StackLayout0.Children.Add(InputEntry1);
                StackLayout0.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromHex("#e0e0e0"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End
                });
            }

            if (Placeholder2 != "")
            {
                StackLayout0.Children.Add(InputEntry2);
                StackLayout0.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromHex("#e0e0e0"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End
                });
            }

            if (PickerTitle != "")
            {
                StackLayout0.Children.Add(Picker0);
                StackLayout0.Children.Add(new BoxView
                {
                    BackgroundColor = Color.FromHex("#e0e0e0"),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 1,
                    VerticalOptions = LayoutOptions.End
                });
            }

            StackLayout0.Children.Add(ButtonStackLayout);
            StackLayout0.Children.Add(MessageLabel);

            ContentPage InputPopup = new ContentPage
            {
                Padding = new Thickness(0, App.Top, 0, 0),
                Content = StackLayout0 
            };

            // Not awaited: the method returns while the page is still appearing, and the caller
            // waits on the task instead.
            Navigation.PushModalAsync(InputPopup);

            InputEntry0.Focus(); //Enters the keyboard right away

            return Tcs0.Task;
        }
    }
}
