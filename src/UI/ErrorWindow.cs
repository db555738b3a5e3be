/*
 * Builds a fixed-size banner that shows one centered message label on a solid-colour background.
 * The message constructor builds the layout first and only then overwrites the label's default
 * text.
 */
using Myra.Graphics2D;
using Myra.Graphics2D.Brushes;
using Myra.Graphics2D.UI;

namespace Sledgemapper.UI
{
    public class ErrorWindow : VerticalStackPanel
    {
        public Label TxtError;

        public ErrorWindow()
        {
            BuildUI();
        }

        public ErrorWindow(string message)
        {
            BuildUI();
            // This must follow BuildUI, which creates TxtError; before that call the field is
            // null.
            TxtError.Text = message;
        }

        private void BuildUI()
        {
            TxtError = new Label("")
            {
                Text = "Error Message",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Id = nameof(TxtError),
            };

            Width = 400;
            Height = 40;
            Padding = new Thickness(10);
            Background = new SolidBrush("#FE3930FF");
            Widgets.Add(TxtError);
        }
    }
}
