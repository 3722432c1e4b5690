using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Almelio.Desktop.BackgroundApp.Controls
{
    /// <summary>
    /// Attached Tracking property that spaces the letters of a TextBlock by shifting characters
    /// with TextEffects. Non-TextBlock targets are ignored.
    /// </summary>
    public class TextBlockExt
    {
        #region Tracking
        public static void SetTracking(DependencyObject textBlock, double value)
        {
            textBlock.SetValue(TrackingProperty, value);
        }
        public static double GetTracking(DependencyObject textBlock)
        {
            return (double)textBlock.GetValue(TrackingProperty);
        }

        //I just chose this property for hooking up tracking.
        public static readonly DependencyProperty TrackingProperty =
            DependencyProperty.RegisterAttached(
                "Tracking", typeof(double), typeof(TextBlockExt),
            new FrameworkPropertyMetadata(0.0d, FrameworkPropertyMetadataOptions.AffectsMeasure, TrackingPropertyChanged));

        private static void OnTextPropertyChanged(object sender, EventArgs e)
        {
            TextBlock textBlock = ((PropertyChangeNotifier)sender).PropertySource as TextBlock;

            //Only apply the effects to TextBlock Controls using this hack.
            if (textBlock == null)
                return;

            //If no Text is set, don't do anything and don't touch the indexes.
            if (string.IsNullOrEmpty(textBlock.Text))
                return;

            //Create the transform "distance"
            TranslateTransform translateFromLeft = new TranslateTransform();
            // Tag must hold a double, which TrackingPropertyChanged stores before calling this.
            translateFromLeft.X = (double)textBlock.Tag;

            //Create a translation from the right
            TranslateTransform translateFromRight = new TranslateTransform();
            translateFromRight.X = -(double)textBlock.Tag;

            //If the effects already use this distance and match the Text's length, leave them as they are
            if (textBlock.TextEffects.Count == textBlock.Text.Length && (textBlock.TextEffects.First().Transform as TranslateTransform).X == translateFromLeft.X)
                return;

            //Remove effects beyond the end of the Text
            while (textBlock.TextEffects.Count > textBlock.Text.Length)
                textBlock.TextEffects.RemoveAt(textBlock.TextEffects.Count - 1);

            //Give the kept effects this distance and stretch them to the end of the Text
            for (int i = 0; i < textBlock.TextEffects.Count; i++)
            {
                textBlock.TextEffects[i].PositionCount = textBlock.Text.Length - i;
                textBlock.TextEffects[i].Transform = translateFromLeft;
            }

            //Create local TextEffects according to the Text in the TextBlock beginning at the LastTextLength
            for (int i = textBlock.TextEffects.Count; i < textBlock.Text.Length; i++)
            {
                TextEffect textEffect = new TextEffect();
                // Effect i covers character i to the end, so character k lies under k+1 effects.
                // With tracking 2 the effects stack to shifts of 2, 4 and 6 for "abc".
                textEffect.PositionCount = textBlock.Text.Length - i;
                textEffect.PositionStart = i;
                //Rearrange the text by applying the designated transforms
                textEffect.Transform = translateFromLeft;

                //Add to the displayed TextEffects
                textBlock.TextEffects.Add(textEffect);
            }

            // Shifting the whole block back by one step leaves "abc" at offsets 0, 2 and 4, so the
            // first character keeps its place.
            textBlock.RenderTransform = translateFromRight;
        }

        private static void TrackingPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            TextBlock textBlock = o as TextBlock;

            //Only apply the effects to TextBlock Controls using this hack.
            if (textBlock == null)
                return;

            //This is kinda nasty, however: keep the tracking value in the Tag.
            textBlock.Tag = e.NewValue;

            //And create effects
            PropertyChangeNotifier notification = new PropertyChangeNotifier(textBlock, "Text");
            notification.ValueChanged += OnTextPropertyChanged;
            // Run once immediately so text that is already set gets spacing without waiting for a
            // Text change.
            OnTextPropertyChanged(notification, new EventArgs());
        }

        #endregion
        
    }
}
