/*
 * Fills a scrollable list with one row per note in the session data. Each row shows the note's
 * text and has two image buttons. The center button publishes a CenterOnTileMessage with the
 * note's X and Y. The view button copies the note into State.Instance.SelectedNote, opens a
 * NoteWindow for it in a modal window, and closes the window holding the list. NoteWindow later
 * reads the coordinates from SelectedNote when saving.
 */
using Myra.Graphics2D.Brushes;
using Myra.Graphics2D.TextureAtlases;
using Myra.Graphics2D;
using Myra.Graphics2D.UI;
using Sledgemapper.Messages;
using Sledgemapper.Shared;
using Sledgemapper.Shared.Entities;
using System.Linq;
using TinyMessenger;

namespace Sledgemapper.UI
{
    public class NoteList : ScrollViewer
    {
        private readonly CommunicationManager CommunicationManager;
        private readonly TinyMessengerHub Messenger;

        public VerticalStackPanel StackNotesList;
        /// <summary>
        /// Builds only the empty stack and reads no notes.
        /// </summary>
        public NoteList() : base("")
        {
            BuildUI();
        }

        /// <summary>
        /// BuildUI must run before the loop, because the loop adds rows to StackNotesList.
        /// </summary>
        public NoteList(CommunicationManager communicationManager, TinyMessengerHub messenger) : base("")
        {
            BuildUI();

            CommunicationManager = communicationManager;
            Messenger = messenger;

            // Notes are read by index through ElementAt, so row order follows the Values
            // collection's enumeration order.
            for (int i = 0; i < CommunicationManager.SessionData.Notes.Values.Count; i++)
            {
                // The note variable is declared inside the loop body, so each button lambda
                // captures its own note, not the last one.
                var note = CommunicationManager.SessionData.Notes.Values.ElementAt(i);

                var noteListItem = new NoteListItem();

                // Formats the note's own string form, then " - ", then its text; the label trims
                // long results with an ellipsis.
                noteListItem.LblNoteText.Text = $"{note} - {note.Text}";
                noteListItem.BtnNoteCenter.Image = new TextureRegion(CachedContent.Instance.Location);
                noteListItem.BtnNoteView.Image = new TextureRegion(CachedContent.Instance.Eye);

                noteListItem.BtnNoteCenter.Click += (s, e) => {
                    Messenger.Publish(new CenterOnTileMessage(this)
                    {
                        X = note.X,
                        Y = note.Y
                    });
                };

                // The editor modal is opened before this list's window is closed.
                noteListItem.BtnNoteView.Click += (s, e) => {
                    EditNote(note);

                    this.GetContainingWindow().Close();
                };

                StackNotesList.AddChild(noteListItem);
            }
        }

        private void EditNote(Note note)
        {
            // SelectedNote gets a new Note with the same X, Y and Text, not the listed instance.
            // NoteWindow's OK handler reads X and Y from it, so it must be set before the window
            // opens.
            State.Instance.SelectedNote = new Note {
                X = note.X,
                Y = note.Y,
                Text = note.Text
            };

            // The title puts the coordinates as X:Y, for example " Note on 3:7" for X 3 and Y 7.
            new NoteWindow(CommunicationManager, note).ShowInModalWindow(Desktop, $" Note on {note.X}:{note.Y}");
        }

        private void BuildUI()
        {
            // Notes vertical stackpanel in scrollviewer
            StackNotesList = new VerticalStackPanel()
            {
                Proportions = {
                    new Proportion()
                    {
                        Type = ProportionType.Fill
                    }
                },
                Id = "StackNotesList"
            };

            Content = StackNotesList;
        }
    }

    /// <summary>
    /// A single row of the note list: a 300-wide label that trims with an ellipsis, followed by the
    /// view and center image buttons.
    /// </summary>
    public class NoteListItem : HorizontalStackPanel
    {
        public Label LblNoteText;
        public ImageButton BtnNoteView;
        public ImageButton BtnNoteCenter;

        public NoteListItem()
        {
            BuildUI();
        }

        private void BuildUI()
        {
            // The placeholder text is shown only until NoteList replaces it with the real note
            // text.
            LblNoteText = new Label
            {
                Text = "13:13 - Something like this, very long and trimmed",
                AutoEllipsisMethod = AutoEllipsisMethod.Character,
                Width = 300,
                VerticalAlignment = VerticalAlignment.Center,
                Id = "LblNoteText"
            };

            BtnNoteView = new ImageButton
            {
                Width = 20,
                Height = 20,

                Padding = new Thickness(5),
                VerticalAlignment = VerticalAlignment.Center,

                Id = "BtnNoteView"
            };

            BtnNoteCenter = new ImageButton
            {
                Width = 20,
                Height = 20,

                Padding = new Thickness(5),
                VerticalAlignment = VerticalAlignment.Center,

                Id = "BtnNoteCenter"
            };

            Spacing = 15;
            VerticalAlignment = VerticalAlignment.Center;
            // The 8-pixel bottom margin separates stacked rows, and the dark grey background marks
            // each row.
            Margin = new Thickness(0, 0, 0, 8);
            Padding = new Thickness(4);
            Background = new SolidBrush("#404040FF");
            Widgets.Add(LblNoteText);
            Widgets.Add(BtnNoteView);
            Widgets.Add(BtnNoteCenter);
        }
    }
}
