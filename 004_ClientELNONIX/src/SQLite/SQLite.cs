/*
 * Declares two flag enums: one for opening a SQLite connection and one for table creation options.
 * Their members combine with bitwise OR.
 */
using System;
using System.Runtime.CompilerServices;

using System.Linq.Expressions;


#pragma warning disable 1591 // XML docs

namespace SQLite {
  [Flags]
  public enum SQLiteOpenFlags {
    /// <summary>
    /// These match SQLite's open flag values, so ReadWrite | Create gives 2 | 4 = 6.
    /// </summary>
    ReadOnly = 1, ReadWrite = 2, Create = 4,
    NoMutex = 0x8000, FullMutex = 0x10000,
    SharedCache = 0x20000, PrivateCache = 0x40000,
    ProtectionComplete = 0x00100000,
    ProtectionCompleteUnlessOpen = 0x00200000,
    ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
    ProtectionNone = 0x00400000
  }

  [Flags]
  public enum CreateFlags {
    None = 0,
    ImplicitPK = 0x1,
    ImplicitIndex = 0x2,
    /// <summary>
    /// AllImplicit equals ImplicitPK | ImplicitIndex, that is 0x1 | 0x2 = 0x3.
    /// </summary>
    AllImplicit = 0x3,
    AutoIncPK = 0x4
  }
};
