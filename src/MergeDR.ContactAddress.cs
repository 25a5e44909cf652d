namespace DuplicateRemover {
using Redemption;

internal static partial class MergeDR {
    // Sometimes we need an empty structure with empty elements
    // so an uninialized variable of a type TContactAddress is not enough:
    // we still cannot check if it's not filled or not (it's enough to check it's not null)
    private partial class TContactAddress {
        /// <summary>
        /// Copy constructor: copies every address field plus the dirty flag and source property, so
        /// the copy is written back like the original would be.
        /// </summary>
        public TContactAddress(TContactAddress oOther) {
            sCity			= oOther.sCity;
            sCountry		= oOther.sCountry;
            sPostalCode		= oOther.sPostalCode;
            sPostOfficeBox	= oOther.sPostOfficeBox;
            sState			= oOther.sState;
            sStreet			= oOther.sStreet;
            sFullAddress	= oOther.sFullAddress;
            _bDirty			= oOther._bDirty;
            _nSrcProp		= oOther._nSrcProp;
        }
    }
}
}
