/*
 * Presents the current campaign's maps as a selectable list with New, Load and Cancel buttons.
 * After construction, LoadMaps fetches the maps and adds one row per map. Touching a row runs
 * OnMapSelected, which highlights that row and records its name and id in two private fields.
 * BtnLoadMap_Click reads those fields, writes them to the shared State singleton and publishes a
 * MapOpenedMessage. New opens a MapWindow in a modal window and closes this one.
 */
using Myra.Graphics2D.UI;
using System.Threading.Tasks;
using Myra.Graphics2D;
using System;
using Sledgemapper.Messages;
using Microsoft.Extensions.Configuration;
using Myra.Graphics2D.Brushes;
using TinyMessenger;
using Sledgemapper.Shared.Entities;

namespace Sledgemapper.UI
{
    public class MapList : VerticalStackPanel
    {
        /// <summary>
        /// Holds the text of the last touched row. It stays null until a row is selected, so Load
        /// does nothing before then.
        /// </summary>
        private string _selectedMap;
        /// <summary>
        /// Holds the Guid taken from the selected row's Tag. It starts as Guid.Empty, which the
        /// Load handler treats as "nothing selected".
        /// </summary>
        private Guid _selectedMapId;
        public VerticalStackPanel StackMapsList;
        public TextButton BtnNewMap;
        public TextButton BtnLoadMap;
        public TextButton BtnCancelMap;

        /// <summary>
        /// Builds only the layout and wires no button handlers, so its buttons do nothing when
        /// clicked.
        /// </summary>
        public MapList()
        {
            BuildUI();
        }

        private CommunicationManager CommunicationManager { get; }

        private TinyMessengerHub Messenger { get; }

        public MapList(CommunicationManager communicationManager, TinyMessengerHub messenger)
        {
            CommunicationManager = communicationManager;
            Messenger = messenger;

            BuildUI();

            // Opens the new map window first, then closes the window that holds this list, so the
            // new modal replaces it.
            BtnNewMap.Click += (s, e) => {
                OnMenuMapNew(s, e);

                this.GetContainingWindow().Close();
            };
            BtnLoadMap.Click += BtnLoadMap_Click;
            BtnCancelMap.Click += (s, e) => this.GetContainingWindow().Close();
        }

        private void BtnLoadMap_Click(object sender, EventArgs e)
        {
            // Both checks must pass. A null, empty or whitespace name, or an empty id, makes the
            // click a no-op and leaves the window open.
            if (!string.IsNullOrWhiteSpace(_selectedMap) && _selectedMapId != Guid.Empty)
            {
                // The shared State is updated before the message is published, so subscribers see
                // the new map name and id when they handle it.
                State.Instance.MapName = _selectedMap;
                State.Instance.MapId = _selectedMapId;

                Messenger.Publish(new MapOpenedMessage( this, 
                    _selectedMap, 
                    _selectedMapId ));

                this.GetContainingWindow().Close();
            }
        }

        /// <summary>
        /// Returns false when the server call yields null. Otherwise it returns true, even for an
        /// empty list.
        /// </summary>
        public async Task<bool> LoadMaps()
        {
            var maps = await CommunicationManager.GetMaps(State.Instance.CampaignId);

            if(maps == null)
            {
                return false;
            }
            foreach (var map in maps)
            {
                var listItem = new ListItem();
                listItem.ItemName.Text = map.SessionName;
                // The row keeps the map's SessionId in Tag, and OnMapSelected unboxes it back to a
                // Guid.
                listItem.Tag = map.SessionId;
                listItem.TouchUp += OnMapSelected;
                StackMapsList.AddChild(listItem);
            }
            return true;
        }

        private void OnMapSelected(object sender, EventArgs e)
        {
            var item = sender as ListItem;

            // The code treats the row's parent as a Grid whose children are all
            // HorizontalStackPanel rows.
            var grid = item.Parent as Grid;

            // Every row is first reset to the light grey background, so only the touched row keeps
            // the tint set below.
            for (var i = 0; i < grid.ChildrenCount; i++)
            {
                var childRow = grid.GetChild(i) as HorizontalStackPanel;
                childRow.Background = new SolidBrush("#D9D9D9FF");
            }

            item.Background = new SolidBrush(Settings.Instance.OverlayTintColor);

            _selectedMap = item.ItemName.Text;
            _selectedMapId = (Guid)(item.Tag);
        }

        private void OnMenuMapNew(object sender, EventArgs e)
        {
            // Spawn new map window
            var mapWindow = new MapWindow(CommunicationManager, Messenger);
            // Desktop is this widget's desktop, so the new modal opens on the same desktop as the
            // list.
            mapWindow.ShowInModalWindow(Desktop, "New map");
        }

        private void BuildUI()
        {
            // StackMaps
            // Title
            var title = new Label("")
            {
                Text = "Maps",

                HorizontalAlignment = HorizontalAlignment.Center
            };

            // Maps vertical stackpanel in scrollviewer
            StackMapsList = new VerticalStackPanel
            {
                DefaultProportion = new Proportion
                {
                    Type = ProportionType.Auto
                },
                Id = "StackMapsList"
            };

            // The fixed height of 250 keeps the dialog size stable; longer lists scroll inside it.
            var scrollviewer = new ScrollViewer
            {
                Height = 250,
                Content = StackMapsList
            };

            BtnNewMap = new TextButton
            {
                Width = 70,
                Height = 20,

                Padding = new Thickness(5),

                Text = "New",

                HorizontalAlignment = HorizontalAlignment.Center,

                Id = "BtnNewMap"
            };

            BtnLoadMap = new TextButton
            {
                Width = 70,
                Height = 20,

                Padding = new Thickness(5),

                Text = "Load",

                HorizontalAlignment = HorizontalAlignment.Center,

                Id = "BtnLoadMap"
            };

            BtnCancelMap = new TextButton
            {
                Width = 70,
                Height = 20,

                Padding = new Thickness(5),

                Text = "Cancel",

                HorizontalAlignment = HorizontalAlignment.Center,

                Id = "BtnCancelMap"
            };

            // Button horizontal stackpanel
            var buttonStack = new HorizontalStackPanel
            {
                Spacing = 15,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            buttonStack.Widgets.Add(BtnNewMap);
            buttonStack.Widgets.Add(BtnLoadMap);
            buttonStack.Widgets.Add(BtnCancelMap);

            // The panel is 400 wide with 10 padding, and its three children stack from title to
            // list to buttons.
            Spacing = 13;
            Width = 400;
            Padding = new Thickness(10);

            Widgets.Add(title);
            Widgets.Add(scrollviewer);
            Widgets.Add(buttonStack);
        }
    }
}
