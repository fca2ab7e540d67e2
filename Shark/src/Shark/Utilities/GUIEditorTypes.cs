/*
 * Int-backed choice of editor kind: default, folder name or file name.
 */
namespace Shark.Utilities
{
    public enum GUIEditorTypes : int
    {
        Default,
        FolderName,
        FileName
    }
}
