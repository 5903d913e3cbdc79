/*
 * Every change of Rating or MaxStars rebuilds all the star labels from scratch, so the row always
 * matches the bindable properties. IsReadonly is checked only when a star is tapped and does not
 * cause a redraw.
 */
using System;
using Xamarin.Forms;

namespace Civic.Control
{
    /// <summary>
    /// A row of MaxStars stars; a tap on star n sets Rating to n and raises RatingChanged, unless
    /// the bar is read-only.
    /// </summary>
    public class CustomRatingBar : ContentView
    {
        /// <summary>
        /// Rating is a float, but a star is filled only when its position is at most Rating: 3.7
        /// fills stars 1 to 3.
        /// </summary>
        public static readonly BindableProperty RatingProperty = BindableProperty.Create(nameof(Rating), typeof(float), typeof(CustomRatingBar), 0f, propertyChanged: (b, o, n) => ((CustomRatingBar)b).Draw());
        public static readonly BindableProperty MaxStarsProperty = BindableProperty.Create(nameof(MaxStars), typeof(int), typeof(CustomRatingBar), 5, propertyChanged: (b, o, n) => ((CustomRatingBar)b).Draw());
        public static readonly BindableProperty IsReadonlyProperty = BindableProperty.Create(nameof(IsReadonly), typeof(bool), typeof(CustomRatingBar), false);

        public float Rating { get => (float)GetValue(RatingProperty); set => SetValue(RatingProperty, value); }
        public int MaxStars { get => (int)GetValue(MaxStarsProperty); set => SetValue(MaxStarsProperty, value); }
        public bool IsReadonly { get => (bool)GetValue(IsReadonlyProperty); set => SetValue(IsReadonlyProperty, value); }

        public event EventHandler<float> RatingChanged;

        readonly StackLayout stars = new StackLayout { Orientation = StackOrientation.Horizontal };

        public CustomRatingBar()
        {
            Content = stars;
            Draw();
        }

        void Draw()
        {
            stars.Children.Clear();
            // A MaxStars of zero or less draws no stars.
            for (int i = 1; i <= MaxStars; i++)
            {
                // The copy gives each handler its own star number; the loop's i is shared across
                // iterations and would read MaxStars + 1 in every handler.
                int value = i;
                var star = new Label { Text = value <= Rating ? "★" : "☆", FontSize = 24, TextColor = Color.Orange };
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) =>
                {
                    if (IsReadonly) return;
                    // Setting Rating runs Draw, which replaces the tapped label. When the value
                    // equals the current Rating, no redraw happens, but RatingChanged still fires.
                    Rating = value;
                    RatingChanged?.Invoke(this, value);
                };
                star.GestureRecognizers.Add(tap);
                stars.Children.Add(star);
            }
        }
    }
}
