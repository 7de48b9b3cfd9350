/*
 * Stand-in declarations for the ADOX COM type library (Microsoft ADO Ext. for DDL and Security).
 * Mono can't create COM objects, so these carry only the members that the Adox*Impl wrappers call,
 * for the folder to build; nothing here runs.
 */
namespace ADOX
{
    public enum DataTypeEnum { adVarWChar = 202 }
    public enum KeyTypeEnum { adKeyPrimary = 1, adKeyForeign = 2, adKeyUnique = 3 }
    public enum RuleEnum { adRINone = 0, adRICascade = 1, adRISetNull = 2, adRISetDefault = 3 }

    /// <summary>
    /// Every collection shares this one generic interface, which has no enumerator, so foreach over
    /// it won't compile, unlike the ADOX collections, which are enumerable.
    /// </summary>
    public interface Items<T>
    {
        int Count { get; }
        T this[object item] { get; }
        void Delete(object item);
    }

    public interface Property
    {
        string Name { get; }
        object Value { get; set; }
    }

    public interface Catalog
    {
        dynamic ActiveConnection { get; set; }
        object Create(string connectString);
        Tables Tables { get; }
        Procedures Procedures { get; }
        Views Views { get; }
        Users Users { get; }
        Items<Group> Groups { get; }
    }

    public interface Tables : Items<Table> { void Append(object item); }
    public interface Procedures : Items<Procedure> { void Append(string name, object command); }
    public interface Views : Items<View> { void Append(string name, object command); }
    public interface Users : Items<User> { void Append(object item, string password); }
    /// <summary>
    /// In ADOX the type and size are optional, defaulting to adVarWChar and 0; here both must be
    /// passed.
    /// </summary>
    public interface Columns : Items<Column> { void Append(object item, DataTypeEnum type, int definedSize); }
    public interface Indexes : Items<Index> { void Append(object item, object columns); }
    public interface Keys : Items<Key>
    {
        void Append(object item, KeyTypeEnum type, object column, string relatedTable, string relatedColumn);
    }

    public interface Table
    {
        string Name { get; set; }
        Catalog ParentCatalog { get; set; }
        Columns Columns { get; }
        Indexes Indexes { get; }
        Keys Keys { get; }
        Items<Property> Properties { get; }
        dynamic DateCreated { get; }
        dynamic DateModified { get; }
    }

    public interface Column
    {
        string Name { get; set; }
        DataTypeEnum Type { get; set; }
        int DefinedSize { get; set; }
        Catalog ParentCatalog { get; set; }
        Items<Property> Properties { get; }
    }

    public interface Index
    {
        string Name { get; set; }
        bool PrimaryKey { get; set; }
        bool Unique { get; set; }
        Columns Columns { get; }
        Items<Property> Properties { get; }
    }

    public interface Key
    {
        string Name { get; set; }
        string RelatedTable { get; set; }
        KeyTypeEnum Type { get; set; }
        RuleEnum UpdateRule { get; set; }
        RuleEnum DeleteRule { get; set; }
        Columns Columns { get; }
    }

    public interface Procedure
    {
        string Name { get; }
        dynamic Command { get; set; }
        dynamic DateCreated { get; }
        dynamic DateModified { get; }
    }

    public interface View
    {
        string Name { get; }
        dynamic Command { get; set; }
        dynamic DateCreated { get; }
        dynamic DateModified { get; }
    }

    public interface User
    {
        string Name { get; set; }
        Catalog ParentCatalog { get; set; }
        void ChangePassword(string oldPassword, string newPassword);
    }

    public interface Group
    {
        string Name { get; }
    }
}
