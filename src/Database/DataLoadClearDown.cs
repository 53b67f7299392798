/*
 * Runs a startup pass over the media databases. Process always calls InitializeData, which
 * initializes the picture and music databases. Only when the static DoCleardown flag is true does
 * it then call ClearDownData, which clears down the video, folder, picture and music databases in
 * that order. All state is static, so the flag has to be set before Process is called for the
 * clear-down to happen.
 */
using System;
using System.Threading;

using MediaPortal.Configuration;
using MediaPortal.Util;
using MediaPortal.GUI.Library;
using MediaPortal.Picture.Database;
using MediaPortal.Music.Database;
using MediaPortal.Folder.Database;
using MediaPortal.Video.Database;

namespace MediaPortal.Database
{
    public class DataLoadClearDown : IDisposable
    {
        #region global vars

        public static int _getDatabaseClearDownThreadNumber = 0;
        public static Thread _getDatabaseClearDownThread;
        public static bool _getDatabaseClearDownThreadAbort = false;
        /// <summary>
        /// Static and shared by every caller, and read only by Process, so one setting affects each
        /// later Process call.
        /// </summary>
        private static bool _doCleardown = false;

        public static bool DoCleardown
        {
            get { return _doCleardown; }
            set { _doCleardown = value; }
        }

        #endregion

        #region global functions

        public void Dispose()
        {
        }

        private static void ClearDownData(bool pIsLoad)
        {
            Log.Debug("DataLoadClearDown: ClearDownData: start");

            VideoDatabase.ClearDownVideoDB();
            FolderDatabase.ClearDownFolderDB();
            PictureDatabase.ClearDownPictureDB();
            MusicDatabase.ClearDownMusicDB();
        }

        private static void InitializeData(bool pIsLoad)
        {
            Log.Debug("DataLoadClearDown: InitializeData: start");

            PictureDatabase.InitializeData(true);
            MusicDatabase.InitializeData(true);
        }

        public static void Process()
        {
            Log.Debug("DataLoadClearDown: Process: start");

            InitializeData(true);

            if (_doCleardown)
            {
                ClearDownData(true);
            }
        }

        #endregion
    }
}
