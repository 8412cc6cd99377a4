/*
 * Category adds a name and sync state to CategorySubset: dirty and deleted flags, local
 * modification time and version. CategoryCollection is serialized under the XML root Categories.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using Synchronization.Objects;
using System;

namespace Client.ELNONIX.Objects
{
public class Category : CategorySubset, ICategory
{


#region ICategory Members

public string Name
{
get;
set;
}

public bool IsDirty { get; set; }
public bool IsDeleted { get; set; }

public DateTime LocalModified { get; set; }
public Guid? Version { get;set; }

#endregion
}

[XmlRootAttribute("Categories")]
public class CategoryCollection : List<Category>
{ 
}
}
