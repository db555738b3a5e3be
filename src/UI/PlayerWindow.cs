/*
 * Builds its widgets first, then wires the Invite button. A click checks that the e-mail field is
 * not blank, sends the invite through CommunicationManager.Api, and closes the hosting window on
 * success. On failure the exception goes to Sentry, an ErrorMessage is published, and the window
 * stays open.
 */
using Myra.Graphics2D;
using Myra.Graphics2D.UI;
using Sentry;

namespace Sledgemapper.UI
{
    /// <summary>
    /// Panel with an e-mail field and an "Invite" button that adds that registered user to the
    /// current campaign. It is hosted as the content of a Myra Window, which a successful invite
    /// closes.
    /// </summary>
    public class PlayerWindow : VerticalStackPanel
    {
        private readonly CommunicationManager CommunicationManager;

        public TextBox TxtEmail;
        public TextButton BtnInvitePlayer;

        public PlayerWindow(CommunicationManager communicationManager)
        {
            // BuildUI creates BtnInvitePlayer, so it has to run before the Click subscription
            // below, which would otherwise hit a null button.
            BuildUI();

            CommunicationManager = communicationManager;
            BtnInvitePlayer.Click += OnButtonInvitePlayerClicked;
        }

        private async void OnButtonInvitePlayerClicked(object sender, System.EventArgs e)
        {
            // A blank field is marked red by ValidateTextbox and no call is made.
            if (!TxtEmail.ValidateTextbox())
                return;

            try
            {
                // The campaign Guid is passed as a string because InvitePlayer's route parameter
                // is a string.
                await CommunicationManager.Api.InvitePlayer(State.Instance.CampaignId.ToString(), TxtEmail.Text);
            }
            catch (System.Exception ex)
            {
                SentrySdk.CaptureException(ex);
                CommunicationManager.Messenger.Publish(new Messages.ErrorMessage(this, "Error inviting player"));
                // Returning here skips the Close below, so the user can fix the address and try
                // again.
                return;
            }
            // Walks up the parents to the hosting Window, so the panel must sit inside one.
            this.GetContainingWindow().Close();
        }

        private void BuildUI()
        {
            var label = new Label("")
            {
                Text = "E-mail"
            };

            // GridColumn 1 puts the box in the second column; the label stays in column 0.
            TxtEmail = new TextBox("")
            {
                Id = nameof(TxtEmail),
                GridColumn = 1,
            };

            // The first column is a fixed 60 pixels wide for the label, and the second takes the
            // remaining width.
            var grid = new Grid
            {
                ColumnSpacing = 25,
                RowSpacing = 10,
                ColumnsProportions =
                {
                    new Proportion
                    {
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
            grid.Widgets.Add(TxtEmail);

            BtnInvitePlayer = new TextButton("")
            {
                Id = nameof(BtnInvitePlayer),
                Text = "Invite",
                Padding = new Thickness(10, 5),
                HorizontalAlignment = HorizontalAlignment.Center,
            };

            // These lines set up the panel itself: 16 pixels between the grid and the button,
            // centred, 300 pixels wide.
            Spacing = 16;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            Width = 300;
            Padding = new Thickness(10);

            Widgets.Add(grid);
            Widgets.Add(BtnInvitePlayer);
        }
    }
}
