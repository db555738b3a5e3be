using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Myra.Graphics2D;
using Myra.Graphics2D.Brushes;
using Myra.Graphics2D.UI;
using Sledgemapper.UI;

namespace Sledgemapper
{
    public static class Extensions
    {
        /// <summary>
        /// Every asset of a content folder, keyed by its file name without extension, in name order.
        /// </summary>
        public static Dictionary<string, T> LoadContentFolder<T>(this ContentManager contentManager, string contentFolder)
        {
            var folder = new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, contentManager.RootDirectory, contentFolder));
            return folder.GetFiles("*.xnb")
                .Select(file => Path.GetFileNameWithoutExtension(file.Name))
                .OrderBy(name => name, StringComparer.Ordinal)
                .ToDictionary(name => name, name => contentManager.Load<T>($"{contentFolder}/{name}"));
        }

        /// <summary>
        /// The string cut into parts of partLength characters; the last may be shorter.
        /// </summary>
        public static IEnumerable<string> Split(this string str, int partLength)
        {
            for (var i = 0; i < str.Length; i += partLength)
            {
                yield return str.Substring(i, Math.Min(partLength, str.Length - i));
            }
        }

        public static void ShowInModalWindow(this Widget widget, Desktop desktop, string title)
        {
            new Window { Title = title, Content = widget }.ShowModal(desktop);
        }

        public static Window GetContainingWindow(this Widget widget)
        {
            Widget container = widget;
            while (container != null && !(container is Window))
            {
                container = container.Parent;
            }
            return (Window)container;
        }

        public static (Window window, T content) GetParentContentInWindow<T>(this Widget widget) where T : Widget
        {
            Window window = widget.GetContainingWindow();
            return (window, window.Content as T);
        }

        /// <summary>
        /// False, with the box marked red, for an empty or blank field; true, with the mark
        /// cleared, otherwise.
        /// </summary>
        public static bool ValidateTextbox(this TextBox textBox)
        {
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                textBox.Border = new SolidBrush(Color.Red);
                textBox.BorderThickness = new Thickness(2);
                return false;
            }
            textBox.Border = null;
            textBox.BorderThickness = new Thickness(0);
            return true;
        }

        /// <summary>
        /// Shows the banner at the top of the desktop for a few seconds, then removes it.
        /// </summary>
        public static async void Toast(this ErrorWindow errorWindow, Desktop desktop)
        {
            errorWindow.HorizontalAlignment = HorizontalAlignment.Center;
            errorWindow.VerticalAlignment = VerticalAlignment.Top;
            errorWindow.Top = 80;
            desktop.Widgets.Add(errorWindow);
            await Task.Delay(4000);
            desktop.Widgets.Remove(errorWindow);
        }
    }
}
