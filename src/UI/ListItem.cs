/*
 * Builds one row for a list: a 30-pixel-high horizontal panel with padding, a 2-pixel border and a
 * solid background, holding one vertically centered label. Callers set the row's text through the
 * public ItemName label, because BuildUI always fills it with the same fixed name.
 */
using Myra.Graphics2D;
using Myra.Graphics2D.Brushes;
using Myra.Graphics2D.UI;

namespace Sledgemapper.UI
{
    public class ListItem : HorizontalStackPanel
    {
        public Label ItemName;

        public ListItem()
        {
            BuildUI();
        }

        private void BuildUI()
        {
            ItemName = new Label("")
            {
                Text = "Highfell",
                TextColor = FontStashSharp.RichText.ColorStorage.CreateColor(32, 32, 32, 255),
                Margin = new Thickness { Left = 10, Top = 0, Right = 0, Bottom = 0 },
                VerticalAlignment = VerticalAlignment.Center,
                Id = nameof(ItemName),
            };


            VerticalAlignment = VerticalAlignment.Center;
            Height = 30;
            BorderThickness = new Thickness(2);
            Padding = new Thickness(5);
            Background = new SolidBrush("#D9D9D9FF");
            Id = "PnlListItem";
            Widgets.Add(ItemName);
        }
    }
}
