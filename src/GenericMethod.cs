using System.Data;
using System.IO;

/// Helper methods that the pages share.
public class GenericMethod
{
    ///*** Tells whether the folder exists, and creates it when asked; pathType "P": a physical path, used as given
    public bool IsDirectoryExist(string path, bool create, string pathType)
    {
        if (Directory.Exists(path))
        {
            return true;
        }
        if (create)
        {
            Directory.CreateDirectory(path);
        }
        return false;
    }

    ///*** For "DT": true when the DataTable is null or has fewer than minRows rows
    public bool isObjNull(string objType, object obj, int minRows)
    {
        if (objType == "DT")
        {
            return obj == null || ((DataTable)obj).Rows.Count < minRows;
        }
        return obj == null;
    }
}
