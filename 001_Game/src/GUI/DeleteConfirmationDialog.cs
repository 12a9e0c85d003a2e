/*
 * Modal-style Yes/No window asking whether to delete a named saved world. The constructor lays out
 * two centred labels and two buttons, then registers the window with the game's GUI manager, so
 * building it is enough to show it. Both buttons close the window; only Yes first sets the flag
 * exposed through Delete, which the caller reads after the window closes.
 */
using System;
using Game.GUI.Controls;

namespace Game.GUI
{
    /// <summary>
    /// Simple window that provides a Yes/No question dialog that confirms
    /// the user wants to delete a saved world.
    /// </summary>
    public sealed class DeleteConfirmationDialog : Window
    {
        #region Fields (1) 

        /// <summary>
        /// Stays false unless Yes is clicked, so closing with No leaves the answer as "do not
        /// delete".
        /// </summary>
        bool _delete = false;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="worldName">Name of the world to delete</param>
        public DeleteConfirmationDialog( Manager manager, string worldName )
            :
            base( manager )
        {
            Init();

            Text = "Delete World?";
            Width = 512;
            Height = 108;
            Resizable = false;
            // Size is set before centring so Center works from the final 512 by 108 size.
            Center();
                        
            _delete = false;

            Label questionLabel = new Label( Manager );
            questionLabel.Init();
            questionLabel.Top = questionLabel.Margins.Top;
            questionLabel.Left = questionLabel.Margins.Left;
            questionLabel.Text = "Are you sure you want to delete world";
            // Label widths span the client area minus horizontal margins, so MiddleCenter
            // alignment centres the text in the window.
            questionLabel.Width = ( ClientWidth - questionLabel.Margins.Horizontal );
            questionLabel.Alignment = Alignment.MiddleCenter;
            Add( questionLabel );

            Label worldNameLbl = new Label( Manager );
            worldNameLbl.Init();
            // The world-name row sits directly under the question, separated by both labels'
            // margins.
            worldNameLbl.Top = questionLabel.Top + questionLabel.Height + questionLabel.Margins.Bottom + worldNameLbl.Margins.Top;
            worldNameLbl.Left = worldNameLbl.Margins.Left;
            worldNameLbl.Text = worldName;
            worldNameLbl.Width = ( ClientWidth - worldNameLbl.Margins.Horizontal );
            worldNameLbl.Alignment = Alignment.MiddleCenter;
            Add( worldNameLbl );
            
            Button noBtn = new Button( Manager );
            noBtn.Top = worldNameLbl.Top + worldNameLbl.Height + worldNameLbl.Margins.Bottom + noBtn.Margins.Top;
            // No ends just left of centre: with a ClientWidth of 500, its right edge is at 250
            // minus its left margin, mirroring Yes.
            noBtn.Left = ( ClientWidth / 2 ) - noBtn.Width - noBtn.Margins.Left;
            noBtn.Text = "No";
            noBtn.Click += delegate( object sender, Controls.EventArgs e )
            {
                Close();
            };
            Add( noBtn );

            Button yesBtn = new Button( Manager );
            yesBtn.Top = worldNameLbl.Top + worldNameLbl.Height + worldNameLbl.Margins.Bottom + yesBtn.Margins.Top;
            // Yes starts just right of centre, offset by its right margin, giving a gap between
            // the two buttons.
            yesBtn.Left = ( ClientWidth / 2 ) + yesBtn.Margins.Right;
            yesBtn.Text = "Yes";
            yesBtn.Click += delegate( object sender, Controls.EventArgs e )
            {
                // The flag is set before Close so it already holds true when the window closes.
                _delete = true;
                Close();
            };
            Add( yesBtn );

            // add ourselves to the GUI.
            GnomanEmpire.Instance.GuiManager.Add( this );
        } // DeleteConfirmationDialog()

        #endregion Constructors 

        #region Properties (1) 

        /// <summary>
        /// Boolean that indicates whether the player actually wants to delete
        /// or not.
        /// </summary>
        public bool Delete
        {
            // Read-only; only the Yes handler changes the field.
            get { return _delete; }
        }

        #endregion Properties 
    }
}
