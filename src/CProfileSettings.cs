/*
 * Holds two kinds of saved profile settings: a reference to a store folder reached through
 * Redemption, and a typed value for a named property key. CProfileFolder keeps a folder as a
 * session name, an entry/store ID pair, an optional default-folder kind and a path. It can be
 * filled from a live RDOFolder or from another instance, and it reports whether it holds any
 * locator and whether it holds only the fallback ones. CProfileFieldValue pairs a key with a value
 * limited to six types, and tags each value with an EProfileFieldValueType so that a null can
 * still carry a type.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace DuplicateRemover
{
    // PST folder data
    class CProfileFolder
    {
        public string SessionName { get; private set; }
        public EntryStoreID ID { get; private set; }
        public Redemption.rdoDefaultFolders? DefaultFolder { get; set; }
        public string Path { get; set; }
        public CProfileFolder()
        {
            // ID is created here and only mutated afterwards, so Set and CopyFrom write into this
            // object rather than replacing it.
            ID = new EntryStoreID(null, null);
            Clear();
        }
        public void CopyFrom(CProfileFolder other)
        {
            SessionName = other.SessionName;
            // Copies the two ID strings field by field so the two folders keep separate
            // EntryStoreID objects.
            ID.EntryID = other.ID.EntryID;
            ID.StoreID = other.ID.StoreID;
            Path = other.Path;
            if (other.DefaultFolder == null)
            {
                DefaultFolder = null;
            }
            else
            {
                DefaultFolder = other.DefaultFolder.Value;
            }
        }
        public void Clear()
        {
            // SessionName is left unchanged; only Set and CopyFrom change it.
            ID.Clear();
            DefaultFolder = null;
            Path = string.Empty;
        }
        public void Set(string SessionName, string EntryID, string StoreID, string Path, Redemption.rdoDefaultFolders? peDefaultFolder)
        {
            this.SessionName = SessionName;
            ID.EntryID = EntryID;
            ID.StoreID = StoreID;
            this.Path = Path;
            this.DefaultFolder = peDefaultFolder;
        }
        public void Set(Redemption.RDOFolder folder)
        {
            // The path and the default-folder kind come from Globals helpers.
            Set(folder.Session.ProfileName, folder.EntryID, folder.StoreID, Globals.GetFolderPath(folder), Globals.IsFolderDefault(folder));
        }
        public bool IsEmpty
        {
            // Because && binds before ||, this is true only when the entry/store pair is
            // incomplete, DefaultFolder is null and Path is empty; e.g. an EntryID with an empty
            // StoreID and no path still counts as empty.
            get { return !(!string.IsNullOrEmpty(ID.EntryID) && !string.IsNullOrEmpty(ID.StoreID) || (DefaultFolder != null) || !String.IsNullOrEmpty(Path)); }
        }
        public bool IsUnresolved 
        {
            // True when the entry/store pair is incomplete but a default-folder kind or a path is
            // present; a complete pair gives false, and so does a fully empty folder.
            get { return (!string.IsNullOrEmpty(ID.EntryID) && !string.IsNullOrEmpty(ID.StoreID)) ? false : ((DefaultFolder != null) || !String.IsNullOrEmpty(Path)); }
        }
    }

    // Profile data (requested by user)
    class CProfileFieldValue
    {
        public string Key { get; set; }
        public string KeyNoPrefix
        { 
            get
            {
                try
                {
                    // Any exception from the property lookup is swallowed and reported as null,
                    // which also makes IsValid false.
                    return Key == null ? null : Props.GetProperty(Key, false).KeyNoPrefix;
                }
                catch
                {
                    return null;
                }
            }
        }
        public EProfileFieldValueType? Type { get; private set; }
        public object Value { get; private set; }

        public string DisplayValue
        {
            get { return (this.Value != null ? this.Value.ToString() : string.Empty); }
        }
        public CProfileFieldValue()
        {
            Clear();
        }
        /// <summary>
        /// Only the key is copied; Value and Type are reset, so the copy needs a new SetValue call
        /// before IsValid holds.
        /// </summary>
        public void CopyFrom(CProfileFieldValue other)
        {
            Key = other.Key;
            Value = null;
            Type = null;
        }
        public void Clear()
        {
            Key = null;
            Value = null;
            Type = null;
        }
        /// <summary>
        /// A typed null counts as valid, since only Type is checked, not Value.
        /// </summary>
        public bool IsValid { get { return !string.IsNullOrEmpty(KeyNoPrefix) && (Type != null); } }
        public override string ToString()
        {
            if (Type != null)
            { 
                // Gives the type name, then the value, with quotes only for strings; e.g. ptString
                // with abc gives ptString( "abc" ), and ptLong with 5 gives ptLong( 5 ).
                return String.Format("{0}( {2}{1}{2} )", Type.ToString(), Value == null ? "null" : Value.ToString(), (Type.HasValue && Type.Value == EProfileFieldValueType.ptString)? "\"" : string.Empty);
            }
            return "null";
        }
        public void SetValue(object value)
        {
            SetValueEx(value, null);
        }
        public void SetValue(object value, EProfileFieldValueType eType)
        {
            SetValueEx(value, eType);
        }
        private void SetValueEx(object value, EProfileFieldValueType? peType)
        {
            // Resetting first means a throw below, including a failed cast, leaves the field
            // untyped rather than half set.
            Value = null;
            Type = null;

            if (value == null)
            {
                // A null has no runtime type, so the caller must name one.
                if (peType == null)
                    throw new Exception("CProfileFieldValue.SetValue - you must set type for null value");
                else
                {
                    this.Value = value;
                    this.Type = peType;
                }
            }
            else if (peType != null)
            {
                // These casts unbox, so the boxed value must be exactly the named type; e.g. an
                // Int32 passed with ptShort throws InvalidCastException rather than converting.
                switch (peType.Value)
                {
                    case EProfileFieldValueType.ptBoolean:
                        this.Value = (Boolean)value;
                        break;
                    case EProfileFieldValueType.ptShort:
                        this.Value = (Int16)value;
                        break;
                    case EProfileFieldValueType.ptLong:
                        this.Value = (Int32)value;
                        break;
                    case EProfileFieldValueType.ptDouble:
                        this.Value = (Double)value;
                        break;
                    case EProfileFieldValueType.ptDateTime:
                        this.Value = (DateTime)value;
                        break;
                    case EProfileFieldValueType.ptString:
                        this.Value = (string)value;
                        break;
                    default:
                        throw new Exception("CProfileFieldValue.SetValue - Invalid type");
                }
                this.Type = peType;
            }
            else
            {
                // Without an explicit type, the runtime type picks one of the six; any other type,
                // such as Int64 or Single, throws.
                if (value is Boolean)
                {
                    this.Value = (Boolean)value;
                    this.Type = EProfileFieldValueType.ptBoolean;
                }
                else if (value is Int16)
                {
                    this.Value = (Int16)value;
                    this.Type = EProfileFieldValueType.ptShort;
                }
                else if (value is Int32)
                {
                    this.Value = (Int32)value;
                    this.Type = EProfileFieldValueType.ptLong;
                }
                else if (value is Double)
                {
                    this.Value = (Double)value;
                    this.Type = EProfileFieldValueType.ptDouble;
                }
                else if (value is DateTime)
                {
                    this.Value = (DateTime)value;
                    this.Type = EProfileFieldValueType.ptDateTime;
                }
                else if (value is string)
                {
                    this.Value = (string)value;
                    this.Type = EProfileFieldValueType.ptString;
                }
                else
                {
                    throw new Exception("CProfileFieldValue.SetValue - Unsupported type - " + value.GetType().ToString());
                }
            }
        }
    }
}
