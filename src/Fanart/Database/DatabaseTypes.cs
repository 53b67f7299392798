/*
 * Plain mutable value holders for the fanart database code: a key with a long value, a
 * configuration row, a record label tied to an album, and a media image that links media, image,
 * provider, category and key. Each public property reads and writes one private field with no
 * validation. Every type has a parameterless constructor and a constructor that sets every field.
 */
namespace MediaPortal.Fanart.Database
{
    #region types

    public class TypeKeyValue
    {
        /// <summary>
        /// Until it is set, Key is null and Value is 0.
        /// </summary>
        private string sKey = null;
        private long nValue = 0;

        public TypeKeyValue()
        {    
        }

        /// <summary>
        /// Both values are stored exactly as given; a null key is accepted.
        /// </summary>
        public TypeKeyValue(string pKey, long pValue)
        {
            sKey = pKey;
            nValue = pValue;
        }

        public string Key
        {
            get { return sKey; }
            set { sKey = value; }
        }

        public long Value
        {
            get { return nValue; }
            set { nValue = value; }
        }
    }

    public class TypeConfigTable
    {
        private string sKey = null;
        private string sImage = null;
        /// <summary>
        /// A default instance starts out disabled, not available for random use, unlocked, with a
        /// null key and image and a media id of 0.
        /// </summary>
        private bool isEnabled = false;
        private bool isAvailableRandom = false;
        private bool isLocked = false;
        private long nMediaId = 0;

        public TypeConfigTable()
        {
        }

        /// <summary>
        /// The three flags come before the image in the argument list, even though the image is
        /// declared before them, so positional callers must follow this order.
        /// </summary>
        public TypeConfigTable(string pKey, bool pEnabled, bool pAvailableRandom, bool pLocked, string pImage, long pMediaId)
        {
            sKey = pKey;
            isEnabled = pEnabled;
            isAvailableRandom = pAvailableRandom;
            isLocked = pLocked;
            sImage = pImage;
            nMediaId = pMediaId;
        }

        public string Key
        {
            get { return sKey; }
            set { sKey = value; }
        }

        public string Image
        {
            get { return sImage; }
            set { sImage = value; }
        }

        public bool Enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public bool AvailableRandom
        {
            get { return isAvailableRandom; }
            set { isAvailableRandom = value; }
        }

        public bool Locked
        {
            get { return isLocked; }
            set { isLocked = value; }
        }

        public long MediaId
        {
            get { return nMediaId; }
            set { nMediaId = value; }
        }
    }

    public class TypeRecordLabel
    {
        private string sAlbumMBId = null;
        private string sMBId = null;
        private string sName = null;
        /// <summary>
        /// The timestamp is kept as text, not as a DateTime, so its format is whatever the caller
        /// supplies.
        /// </summary>
        private string sTimestamp = null;
        private long nRecordLabelId = 0;
        private long nRecordLabelAlbumId = 0;

        public TypeRecordLabel()
        {
        }

        /// <summary>
        /// The two ids come first, and the album MBId comes last, after the name, rather than next
        /// to MBId.
        /// </summary>
        public TypeRecordLabel(
            long pRecordLabelId, 
            long pRecordLabelAlbumId, 
            string pMBId, 
            string pName, 
            string pAlbumMBId, 
            string pTimestamp)
        {
            nRecordLabelId = pRecordLabelId;
            nRecordLabelAlbumId = pRecordLabelAlbumId;
            sAlbumMBId = pAlbumMBId;
            sMBId = pMBId;
            sName = pName;
            sTimestamp = pTimestamp;
        }

        public string AlbumMBId
        {
            get { return sAlbumMBId; }
            set { sAlbumMBId = value; }
        }
        public string MBId
        {
            get { return sMBId; }
            set { sMBId = value; }
        }

        public string Name
        {
            get { return sName; }
            set { sName = value; }
        }

        public string Timestamp
        {
            get { return sTimestamp; }
            set { sTimestamp = value; }
        }

        public long RecordLabelId
        {
            get { return nRecordLabelId; }
            set { nRecordLabelId = value; }
        }

        public long RecordLabelAlbumId
        {
            get { return nRecordLabelAlbumId; }
            set { nRecordLabelAlbumId = value; }
        }
    }

    public class TypeMediaImage
    {
        private string sCategory = null;
        private string sKey = null;
        private string sProvider = null;
        private string sFilename = null;
        private string sSourcePath = null;
        private long nImageId = 0;
        private long nMediaId = 0;
        /// <summary>
        /// Nullable, so null means no key id; that is different from the 0 that a parameterless
        /// instance starts with.
        /// </summary>
        private long? nKeyId = 0;

        public TypeMediaImage()
        {
        }

        /// <summary>
        /// The argument order is media id, image id, key id, provider, category, key, filename,
        /// source path, which differs from the field declaration order.
        /// </summary>
        public TypeMediaImage(
            long pMediaId, 
            long pImageId, 
            long? pKeyId,
            string pProvider, 
            string pCategory, 
            string pKey, 
            string pFilename, 
            string pSourcePath)
        {
            nMediaId = pMediaId;
            nImageId = pImageId;
            nKeyId = pKeyId;
            sProvider = pProvider;
            sCategory = pCategory;
            sKey = pKey;
            sFilename = pFilename;
            sSourcePath = pSourcePath;
        }

        public string Category
        {
            get { return sCategory; }
            set { sCategory = value; }
        }

        public string Key
        {
            get { return sKey; }
            set { sKey = value; }
        }

        public string Provider
        {
            get { return sProvider; }
            set { sProvider = value; }
        }

        public long MediaId
        {
            get { return nMediaId; }
            set { nMediaId = value; }
        }

        public long ImageId
        {
            get { return nImageId; }
            set { nImageId = value; }
        }

        public long? KeyId
        {
            get { return nKeyId; }
            set { nKeyId = value; }
        }

        public string Filename
        {
            get { return sFilename; }
            set { sFilename = value; }
        }

        public string SourcePath
        {
            get { return sSourcePath; }
            set { sSourcePath = value; }
        }
    }

    #endregion
}
