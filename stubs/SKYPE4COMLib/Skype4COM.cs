// Stand-in for the Skype4COM interop assembly (SKYPE4COMLib), which is generated from the
// Skype client's COM type library on Windows and served by no package registry. It holds only
// the members that MainWindow.btnImport_Click calls, as interfaces: the running Skype client
// hands the real objects in through COM. Where Skype4COM is installed, its interop assembly
// takes this one's place.
using System.Collections;

namespace SKYPE4COMLib
{
    /// <summary>
    /// The Skype client's automation object.
    /// </summary>
    public interface Skype
    {
        Client Client { get; }
        GroupCollection Groups { get; }
        Group CreateGroup(string GroupName);
        void DeleteGroup(int GroupId);
    }

    /// <summary>
    /// The Skype client program.
    /// </summary>
    public interface Client
    {
        bool IsRunning { get; }
    }

    /// <summary>
    /// A contact group in the Skype client.
    /// </summary>
    public interface Group
    {
        string DisplayName { get; }
        int Id { get; }
        void AddUser(string Username);
    }

    /// <summary>
    /// The client's groups, enumerated as Group.
    /// </summary>
    public interface GroupCollection : IEnumerable
    {
    }
}
