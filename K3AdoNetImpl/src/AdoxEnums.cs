/*
 * The selectors that the catalog, key, table, procedure and view wrappers take.
 */
namespace K3AdoNetImpl
{
    public enum AdoxObjectType
    {
        eTable = 0,
        eProcedure,
        eView,
        eUser,
        eGroup
    }

    public enum AdoxObjectProperty
    {
        eCreate = 0,
        eModified
    }

    public enum AdoxKeyRule
    {
        eUpdate = 0,
        eDelete
    }
}
