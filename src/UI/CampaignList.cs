/*
 * Shows a panel that lists campaigns fetched through CommunicationManager, lets one be picked, and
 * can open a dialog to create a new one. LoadCampaigns fills the list, and touching an entry
 * writes its name and id into State.Instance and highlights it. Load then publishes
 * CampaignSelectedMessage and closes the containing window. The _campaignSelected flag links these
 * steps, so Load does nothing until an entry has been touched.
 */
using Myra;
using Myra.Graphics2D.UI;
using System.Threading.Tasks;
using TinyMessenger;
using Sledgemapper.Messages;
using AsyncAwaitBestPractices;
using System;
using Newtonsoft.Json.Linq;

namespace Sledgemapper.UI {
    public class CampaignList : VerticalStackPanel {
        private bool _campaignSelected;

        public VerticalStackPanel StackCampaignsList;
        public TextButton BtnNewCampaign;
        public TextButton BtnLoadCampaign;
        public TextButton BtnCancelCampaign;

        /// <summary>
        /// Builds the layout only; no handlers or services are attached, so its buttons do nothing.
        /// </summary>
        public CampaignList() {
            BuildUI();
        }

        private CommunicationManager CommunicationManager { get; }
        private TinyMessengerHub Messenger { get; }

        public CampaignList(CommunicationManager communicationManager, TinyMessengerHub messenger) {
            // BuildUI must run first: the handlers below attach to buttons it creates, and those
            // fields are null before it runs.
            BuildUI();
            CommunicationManager = communicationManager;
            Messenger = messenger;

            // Opens the new-campaign dialog, then closes the window holding this list.
            BtnNewCampaign.Click += (s, e) => {
                OnMenuCampaignNew(s, e);
                this.GetContainingWindow().Close();
            };

            BtnLoadCampaign.Click += (s, e) => {
                // The flag is cleared before publishing, so a second click without a new selection
                // does nothing.
                if (_campaignSelected) {
                    _campaignSelected = false;
                    Messenger.Publish(new CampaignSelectedMessage(this));
                    this.GetContainingWindow().Close();
                }
            };

            BtnCancelCampaign.Click += (s, e) => {
                this.GetContainingWindow().Close();
            };
        }

        private void OnMenuCampaignNew(object sender, EventArgs e) {
            // Here the sender is a TextButton, so the cast yields null and the dialog opens; the
            // disabled check only applies when a MenuItem is the sender.
            var mi = sender as MenuItem;
            if (mi != null && !mi.Enabled) {
                return;
            }

            CampaignWindow cw = new CampaignWindow(CommunicationManager, Messenger);
            cw.ShowInModalWindow(Desktop, "New campaign");
        }

        /// <summary>
        /// Relies on Tag holding the Guid set in LoadCampaigns; the unboxing cast throws for any
        /// other value.
        /// </summary>
        private void OnCampaignSelected(object sender, EventArgs e) {
            ListItem item = sender as ListItem;
            State.Instance.CampaignName = item.ItemName.Text;
            State.Instance.CampaignId = (System.Guid)item.Tag;
            Grid parent = item.Parent as Grid;
            // Resets each HorizontalStackPanel sibling to grey before tinting the chosen item, so
            // only one entry stays highlighted.
            for (int i = 0; i < parent.ChildrenCount; ++i) {
                if (parent.GetChild(i) is HorizontalStackPanel child) {
                    child.Background = new Myra.Graphics2D.Brushes.SolidBrush("#D9D9D9FF");
                }
            }
            item.Background = new Myra.Graphics2D.Brushes.SolidBrush(Settings.Instance.OverlayTintColor);
            _campaignSelected = true;
        }

        /// <summary>
        /// Returns false and leaves the list as is when the service returns null. Otherwise it
        /// appends one entry per campaign without removing existing ones, so each call adds to what
        /// is already listed.
        /// </summary>
        public async Task<bool> LoadCampaigns() {
            var campaigns = await CommunicationManager.GetCampaigns();
            if (campaigns == null) {
                return false;
            }

            foreach (var campaign in campaigns) {
                // The campaign id travels in Tag and is read back in OnCampaignSelected.
                ListItem item = new ListItem() { ItemName = { Text = campaign.Name }, Tag = campaign.Id };
                item.TouchUp += OnCampaignSelected;
                StackCampaignsList.AddChild(item);
            }
            return true;
        }

        private void BuildUI() {
            var heading = new Label("") {
                Text = "Campaigns",
                HorizontalAlignment = HorizontalAlignment.Center
            };

            StackCampaignsList = new VerticalStackPanel() {
                DefaultProportion = new Proportion() {
                    Type = ProportionType.Auto
                },
                Id = "StackCampaignsList"
            };

            // Fixed 250-pixel height; a longer list scrolls inside it.
            ScrollViewer campaignScroller = new ScrollViewer(""){
                Height = 250,
                Content = StackCampaignsList
            };

            BtnNewCampaign = new TextButton("") {
                Text = "New",
                Width = 70,
                Height = 20,
                Padding = new Myra.Graphics2D.Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Center,
                Id = "BtnNewCampaign"
            };

            BtnLoadCampaign = new TextButton("") {
                Text = "Load",
                Width = 70,
                Height = 20,
                Padding = new Myra.Graphics2D.Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Center,
                Id = "BtnLoadCampaign"
            };

            BtnCancelCampaign = new TextButton("") {
                Text = "Cancel",
                Width = 70,
                Height = 20,
                Padding = new Myra.Graphics2D.Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Center,
                Id = "BtnCancelCampaign"
            };

            var buttons = new HorizontalStackPanel() {
                Spacing = 15,
                HorizontalAlignment = HorizontalAlignment.Right
            };

            buttons.Widgets.Add(BtnNewCampaign);
            buttons.Widgets.Add(BtnLoadCampaign);
            buttons.Widgets.Add(BtnCancelCampaign);

            Spacing = 13;
            Width = 400;
            Padding = new Myra.Graphics2D.Thickness(10);
            Widgets.Add(heading);
            Widgets.Add(campaignScroller);
            Widgets.Add(buttons);
        }
    }
}
