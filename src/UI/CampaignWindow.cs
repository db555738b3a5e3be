using Myra.Graphics2D.UI;
using Sentry;
using Sledgemapper.Shared.Entities;
using TinyMessenger;

namespace Sledgemapper.UI
{
    /// <summary>
    /// Panel with a campaign name field and a "New" button. It is meant to be hosted as the content
    /// of a Myra Window, because a successful click closes the containing window.
    /// </summary>
    public class CampaignWindow : VerticalStackPanel
    {
        private readonly CommunicationManager CommunicationManager;
        private readonly TinyMessengerHub Messenger;

        public TextBox TxtCampaign;
        public TextButton BtnNewCampaign;

        public CampaignWindow()
        {
            BuildUI();
        }

        /// <summary>
        /// The parameterless constructor only builds the layout and wires no handler, so a button
        /// built that way does nothing when clicked.
        /// </summary>
        public CampaignWindow(CommunicationManager communicationManager, TinyMessengerHub messenger)
        {
            BuildUI();

            this.CommunicationManager = communicationManager;
            this.Messenger = messenger;
            BtnNewCampaign.Click += OnButtonNewCampaignClicked;
        }

        /// <summary>
        /// When the name fails ValidateTextbox, the handler returns and the window stays open. Any
        /// failure of the server call is reported to Sentry and shown in the error banner, and the
        /// window stays open.
        /// </summary>
        private async void OnButtonNewCampaignClicked(object sender, System.EventArgs e)
        {
            if (!TxtCampaign.ValidateTextbox())
                return;

            try
            {
                await CommunicationManager.Api.NewCampaign(TxtCampaign.Text);
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
                Messenger.Publish(new Messages.ErrorMessage(this, "Error creating campaign"));
                return;
            }
            this.GetContainingWindow().Close();  
        }

        private void BuildUI()
        {
            var label = new Label("")
            {
                Text = "Campaign"
            };

            TxtCampaign = new TextBox("")
            {
                Id = nameof(TxtCampaign),
                GridColumn = 1,
            };

            var grid = new Grid
            {
                ColumnSpacing = 25,
                RowSpacing = 10,
                ColumnsProportions =
                {
                    new Proportion
                    {
                        // The first column is a fixed 60 pixels for the label, and the text box
                        // fills the rest of the 300 wide panel.
                        Type = ProportionType.Pixels,
                        Value = 60
                    },
                    new Proportion
                    { 
                        Type = ProportionType.Fill
                    }
                }
            };

           grid.Widgets.Add(label);
           grid.Widgets.Add(TxtCampaign);

            BtnNewCampaign = new TextButton("")
            {
                Id = nameof(BtnNewCampaign),
                Text = "New",
                Padding = new Myra.Graphics2D.Thickness(10, 5),
                HorizontalAlignment = HorizontalAlignment.Center,
            };

            Spacing = 16;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            Width = 300;
            Padding = new Myra.Graphics2D.Thickness(10);
 
            Widgets.Add(grid);
            Widgets.Add(BtnNewCampaign);
        }
    }
}
