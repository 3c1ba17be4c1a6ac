namespace Selnevel.CameraMgrProc.CameraConfiguration.Tools
{
    using System.Collections.Generic;

    /// <summary>
    /// Defines various data types as constants.
    /// </summary>
    public static class AdminDataType
    {
        /// <summary>String that defines an integer number </summary>
        public const string TypInt = "int";
        /// <summary>String that defines an unsigned integer number </summary>
        public const string TypUint = "uint";
        /// <summary>String that defines a decimal value number </summary>
        public const string TypFixed = "fixed";
        /// <summary>String that defines a Boolean value </summary>
        public const string TypeBoolean = "boolean";
        /// <summary>String that defines binary data </summary>
        public const string TypeBit = "bit";
        /// <summary>String that defines hexadecimal data </summary>
        public const string TypeHex = "hex";
        /// <summary>String that defines coordinate data </summary>
        public const string TypeCoord = "coord";
        /// <summary>String that defines editable range data (numeric and character string) for numeric fields and character fields </summary>
        public const string TypeScope = "scope";
        /// <summary>String that defines character string data that excludes special symbols from ASCII character string data </summary>
        public const string TypeName = "name";
        /// <summary>String that defines password data </summary>
        public const string TypePass = "pass";
        public const string TypeHpass = "hpass";
        /// <summary>String that defines host data </summary>
        public const string TypeHost = "host";
        /// <summary>String that defines mail address data </summary>
        public const string TypeMail = "mail";
        /// <summary>String that defines alphanumeric character string data which has more than one byte (including standard alphanumeric characters and symbols with values from 0x20 to 0x7E) </summary>
        public const string TypeAtext = "atext";
        /// <summary>String that defines URI character string data </summary>
        public const string TypeUri = "uri";
        /// <summary>String that defines alphanumeric character with a fixed-length string of 1 byte</summary>
        public const string TypeAscii = "ascii";
        /// <summary>String that defines alphanumeric character string data  </summary>
        public const string TypeChar = "char";
        /// <summary>String that defines 16-bit Unicode character</summary>
        public const string TypeUnicode = "unicode";
        /// <summary>String that defines character string data in which special symbols and characters in Unicode character string data are limited</summary>
        public const string TypeUname = "uname";
        /// <summary>String that defines date data </summary>
        public const string TypeDate = "date";
        /// <summary>String that defines time data </summary>
        public const string TypeTime = "time";
        public const string TypeRecord = "record";
        /// <summary>String that defines IPv4 address data </summary>
        public const string TypeInaddr = "inaddr";
        /// <summary>String that defines IPv6 address data </summary>
        public const string TypeInaddr6 = "inaddr6";
        /// <summary>String that defines IPv4 address data and IPv6 address data </summary>
        public const string TypeInaddrx = "inaddrx";
        /// <summary>String that defines multicast address data </summary>
        public const string TypeMcaddrx = "mcaddrx";
        /// <summary>String that defines port number data </summary>
        public const string TypeLport = "lport";
        /// <summary>String that defines port number data </summary>
        public const string TypeHport = "hport";
        /// <summary>String that defines port number data </summary>
        public const string TypeHsport = "hsport";
        /// <summary>String that defines port number data </summary>
        public const string TypeRport = "rport";
        /// <summary>String that defines port number data </summary>
        public const string TypemMcport = "mcport";
        public const string TypeHaccent = "haccent";
        public const string TypeUaccent = "uaccent";
        public const string TypeObuaccent = "obuaccent";
        /// <summary>String that defines character string data in which it is not possible to edit  </summary>
        public const string TypeConst = "const";

        /// <summary>
        /// List of data types
        /// </summary>
        public static List<string> DataTypeList = new List<string>()
        {
            TypInt,
            TypUint,
            TypFixed,
            TypeBoolean,
            TypeBit,
            TypeHex,
            TypeCoord,
            TypeScope,
            TypeName,
            TypePass,
            TypeHost,
            TypeMail,
            TypeAtext,
            TypeUri,
            TypeAscii,
            TypeChar,
            TypeUnicode,
            TypeDate,
            TypeTime,
            TypeRecord,
            TypeInaddr,
            TypeInaddr6,
            TypeInaddrx,
            TypeMcaddrx,
            TypeLport,
            TypeHport,
            TypeHsport,
            TypeRport,
            TypemMcport,
            TypeHaccent,
            TypeUaccent,
            TypeConst,
        };

    }
}
