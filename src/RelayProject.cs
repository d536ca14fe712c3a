using System.IO;

/// <summary>
/// A project of the application, known by its folder.
/// </summary>
public class RelayProject
{
    public string projectFolder;

    public RelayProject(string folder)
    {
        projectFolder = folder;
    }

    /// <summary>
    /// True while the folder exists.
    /// </summary>
    public bool IsValid => Directory.Exists(projectFolder);
}
