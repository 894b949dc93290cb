namespace LorveVan
{
    /// <summary>
    /// Resolves file paths to their on-disk spelling and, when asked, limits them to the local or
    /// install folder.
    /// </summary>
    public interface IPathValidator
    {
        bool ValidateExistedFilePath(string directory, string fileName, out string canonicalFilePath, bool checkDirectory = true);

        bool ValidateExistedFilePath(string filePath, out string canonicalFilePath, bool checkDirectory = true);

        bool ValidatePath(string directory, string fileName, out string canonicalFilePath, bool checkDirectory = true);

        bool ValidatePath(string filePath, out string canonicalFilePath, bool checkDirectory = true);
    }
}
