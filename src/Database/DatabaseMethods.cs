/*
 * Static helpers for the database code: they normalize date and text values, check whether a file
 * can be opened exclusively, detect and strip stack endings from file names, queue a vacuum
 * request through DataManager, and check integer text.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using MediaPortal.Util;
using MediaPortal.GUI.Library;

namespace MediaPortal.Database
{
    public class DatabaseMethods
    {
        /// <summary>
        /// Null or empty input becomes the minimum date literal, so callers always get a date
        /// string; any other value is returned as is, without parsing.
        /// </summary>
        public static string CheckDateTime(string pDateTime)
        {
            string sDateTime = pDateTime;

            if (string.IsNullOrEmpty(sDateTime))
            {
                sDateTime = "0001-01-01 00:00:00";
            }

            return sDateTime;
        }

        /// <summary>
        /// Null and empty strings pass through unchanged; anything else is trimmed, so "  abc "
        /// becomes "abc".
        /// </summary>
        public static string CheckString(string pString)
        {
            string sString = pString;

            if (!string.IsNullOrEmpty(sString))
            {
                sString = pString.Trim();
            }
            return sString;
        }

        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // The open asks for no sharing, so any other open handle makes it throw
                // IOException, which counts as locked; exceptions that are not IOException
                // propagate to the caller.
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            }

            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }

            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        public static bool IsFileStackable(string filename)
        {
            foreach (Regex r in Utils.StackExpression())
            {
                if(r.IsMatch(filename))
                    return true;
            }

            return false;
        }

        public static string RemoveStackEnding(string filename)
        {
            int extensionIndex = -1;

            Utils.RemoveStackEndings(ref filename);

            // After the stack ending is removed, everything from the last dot onward is dropped,
            // so "movie.avi" becomes "movie"; a name with no dot is returned whole.
            extensionIndex = filename.LastIndexOf(".");
            if (extensionIndex != -1)
                filename = filename.Substring(0, extensionIndex);

            return filename;
        }

        public static void VacuumDatabase(int pDatabase)
        {
            Log.Debug("VacuumDatabase: start pDatabase: {0}", pDatabase);

            try
            {
                // This only enqueues the request for DataManager, so the catch covers building and
                // queuing the item, not the vacuum itself.
                TypeQueue pQueueItem = new TypeQueue(null, pDatabase, -1, (int)Transaction.Vacuum, null); //vacuum database

                DataManager.EnQueueData(pQueueItem);
            }
            catch (Exception ex)
            {
                Log.Error("VacuumDatabase: exception err:{0} inner exception: {1} stack: {2}",
                          ex.Message, ex.InnerException, ex.StackTrace);
            }
        }

        public static bool ValidateInteger(string spValue)
        {
            try
            {
               // int.Parse throws on null, non-numeric or out-of-range text such as "3000000000",
               // and each of those cases maps to false.
               int.Parse(spValue);
            }

            catch
            {
                return false; 
            }

            return true;
        }
    }
}
