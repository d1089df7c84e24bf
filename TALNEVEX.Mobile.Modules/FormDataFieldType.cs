/*
 * Enumerates fourteen input kinds a form field can take, numbered from zero in the order declared.
 */
using System.Collections.Generic;

namespace TALNEVEX.Mobile.Modules
{
    public enum FormDataFieldType
    {
        Text,
        Email,
        Date,
        Country,
        Nationality,
        Number,
        Bool,
        List,
        YesNo,
        Monetary,
        BoolReverse,
        Multiple,
        MultiLine,
        Time
    }
}
