/*
 * Plain bookmark record that implements the bookmark and synchronization interfaces through
 * auto-properties only, so it holds no logic. BookMarkCollection lets a list of bookmarks be
 * serialized under the XML root BookMarks.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using Synchronization.Objects;
using System;

namespace Client.ELNONIX.Objects
{
public class BookMark : IBookMark
{
#region IBookMark Members

public string BookFilePath { get; set; }

public int StartingWordIndex { get; set; }

public string Content { get; set; }

public int BookmarkType { get; set; }

public int AnchorIndex { get; set; }

public string Color
{
get;
set;
}

public string Note { get; set; }

#endregion

#region ISyncronizingItem Members

public Guid Id { get; set; }

public DateTimeOffset? Created
{
get;
set;
}

/// <summary>
/// IsDirty, Version and LocalModified are only stored here; nothing in this class sets or checks
/// them.
/// </summary>
public bool IsDirty { get; set; }

public Guid? Version { get; set; }

public DateTime LocalModified { get; set; }

#endregion

#region ISSyncronizingItem Members

public bool IsDeleted { get; set; }

#endregion
}

[XmlRootAttribute("BookMarks")]
public class BookMarkCollection : List<BookMark>
{ 
}
}
