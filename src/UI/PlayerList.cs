/*
 * Lists the usernames of the current campaign's players, with Invite and Cancel buttons. After
 * construction, LoadPlayers fetches the players for State.Instance.CampaignId and adds one
 * non-selectable ListItem per player. Invite opens a PlayerWindow in a modal window and closes
 * this one. Cancel only closes it.
 */
using Myra.Graphics2D;
using Myra.Graphics2D.UI;
using Sledgemapper.Shared.Entities;
using System.Threading.Tasks;

namespace Sledgemapper.UI
{
    public class PlayerList : VerticalStackPanel
    {
        protected readonly CommunicationManager CommunicationManager;
        public VerticalStackPanel StackPlayersList;
        public TextButton BtnInvitePlayer;
        public TextButton BtnCancel;

        /// <summary>
        /// Builds only the layout; the buttons get no handlers and CommunicationManager stays null.
        /// </summary>
        public PlayerList()
        {
            BuildUI();
        }

        public PlayerList(CommunicationManager communicationManager)
        {
            BuildUI();
            CommunicationManager = communicationManager;

            // The invite window is opened before the list's containing window is closed.
            BtnInvitePlayer.Click += (s, e) =>
            {
                ShowAddPLayerWindow();
                this.GetContainingWindow().Close();
            };
            BtnCancel.Click += (s, e) => this.GetContainingWindow().Close();
        }

        /// <summary>
        /// Returns false only when the server returns null. An empty list adds no rows and still
        /// returns true.
        /// </summary>
        public async Task<bool> LoadPlayers()
        {
            var players = await CommunicationManager.GetPlayers(State.Instance.CampaignId);
            if (players == null)
            {
                return false;
            }
            foreach (Player player in players)
            {
                // Rows get no tag or touch handler, so players can be viewed but not selected.
                var listItem = new ListItem();
                listItem.ItemName.Text = player.UserName;
                StackPlayersList.AddChild(listItem);
            }
            return true;
        }

        private void ShowAddPLayerWindow()
        {
            // Spawn invite player window
            var playerWindow = new PlayerWindow(CommunicationManager);
            playerWindow.ShowInModalWindow(Desktop, "Invite player");
        }

        private void BuildUI()
        {
            // Title
            var title = new Label("")
            {
                Text = "Players",

                HorizontalAlignment = HorizontalAlignment.Center
            };

            // Players vertical stackpanel in scrollviewer
            StackPlayersList = new VerticalStackPanel()
            {
                MinHeight = 350,
                MaxHeight = 350,
                Id = "StackPlayersList"
            };

            var scrollviewer = new ScrollViewer
            {
                Content = StackPlayersList,
            };

            BtnInvitePlayer = new TextButton
            {
                Width = 70,
                Height = 20,

                Padding = new Thickness(5),

                Text = "Invite",

                HorizontalAlignment = HorizontalAlignment.Center,

                Id = "BtnInvitePlayer"
            };

            BtnCancel = new TextButton
            {
                Width = 70,
                Height = 20,

                Padding = new Thickness(5),

                Text = "Cancel",

                HorizontalAlignment = HorizontalAlignment.Center,

                Id = "BtnCancel"
            };

            // Button horizontal stackpanel
            var buttonStack = new HorizontalStackPanel
            {
                Spacing = 15,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            buttonStack.Widgets.Add(BtnInvitePlayer);
            buttonStack.Widgets.Add(BtnCancel);

            Spacing = 13;
            Width = 400;
            Padding = new Thickness(10);

            Widgets.Add(title);
            Widgets.Add(scrollviewer);
            Widgets.Add(buttonStack);
        }
    }
}
