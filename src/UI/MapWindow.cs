/*
 * Shows a one-field form for naming a new map in the current campaign. On New, the handler
 * validates the text box and publishes a SignalrConnectionUpdateMessage if the hub connection is
 * not connected. It then asks the server API to create a session. A non-empty Guid from the server
 * counts as success: the handler publishes a MapOpenedMessage with the name and that Guid, then
 * closes the window.
 */
using System;
using Myra.Graphics2D;
using Myra.Graphics2D.UI;
using Sledgemapper.Messages;
using TinyMessenger;

namespace Sledgemapper.UI
{
    public class MapWindow : VerticalStackPanel
    {
        public TextBox TxtMap;
        public TextButton BtnNewMap;

        /// <summary>
        /// Builds only the layout. No click handler is attached, so New does nothing here.
        /// </summary>
        public MapWindow()
        {
           BuildUI();
        }

        public CommunicationManager CommunicationManager { get; }

        public TinyMessengerHub Messenger { get; }

        public MapWindow(CommunicationManager communicationManager, TinyMessengerHub messenger)
        {
            this.CommunicationManager = communicationManager;
            this.Messenger = messenger;

            BuildUI();

            BtnNewMap.Click += OnButtonNewMapClicked;
        }

        /// <summary>
        /// Declared async void because it is an event handler, so the caller never observes the
        /// awaited API call.
        /// </summary>
        private async void OnButtonNewMapClicked(object sender, EventArgs e)
        {
            // Looks up the hosting window and the MapWindow content from the clicked button, so
            // the window can be closed and the text box read.
            var (window, content) = ((TextButton)sender).GetParentContentInWindow<MapWindow>();
            if(!content.TxtMap.ValidateTextbox())
            {
                return;
            }

            // Connect and bind the game to the signalR hub
            if(CommunicationManager.Connection.State != Microsoft.AspNetCore.SignalR.Client.HubConnectionState.Connected)
            {
                // Only publishes the message; the code does not wait for any reconnection before
                // calling the API below.
                Messenger.Publish(new SignalrConnectionUpdateMessage(this));
            }

            var successful = false;
            var sessionGuid = Guid.Empty;
            try
            {
                // Any exception is sent to Sentry and leaves successful false, so the window stays
                // open with the entered name.
                sessionGuid = await CommunicationManager.Api.NewSession( State.Instance.CampaignId, content.TxtMap.Text );
                // An empty Guid returned without an exception also counts as a failure.
                successful = sessionGuid != Guid.Empty;
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
            }

            if(successful)
            {
                Messenger.Publish(new MapOpenedMessage(this, content.TxtMap.Text, sessionGuid));
                window.Close();
            }
        }

        private void BuildUI()
        {
            // Inputbox label
            var label = new Label("")
            {
                Text = "Map"
            };

            // Map textbox
            TxtMap = new TextBox("")
            {
                GridColumn = 1,
                Id = "TxtMap"
            };

            // Inputbox grid
            var inputGrid = new Grid
            {
                ColumnSpacing = 25,
                RowSpacing = 10
            };

            // The first column is a fixed 60 pixels for the label. The second fills the rest and
            // holds the text box through GridColumn = 1.
            inputGrid.ColumnsProportions.Add(new Proportion
            {
                Type = ProportionType.Pixels,
                Value = 60
            });

            inputGrid.ColumnsProportions.Add(new Proportion
            {
                Type = ProportionType.Fill,
            });

            inputGrid.Widgets.Add(label);
            inputGrid.Widgets.Add(TxtMap);

            BtnNewMap = new TextButton("")
            {
                Text = "New",
                Padding = new Thickness(10, 5),

                HorizontalAlignment = HorizontalAlignment.Center,

                Id = "BtnNewMap"
            };

            Spacing = 16;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            Width = 300;

            Padding = new Thickness(10);

            Widgets.Add(inputGrid);
            Widgets.Add(BtnNewMap);
        }
    }
}
