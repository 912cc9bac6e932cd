namespace Mk.Common.Gamecore {
    /** The editor's menu type; Mks.UnityEditorInit looks for its MenuItem attribute in an editor build. */
    public class MkAvatar {
    }
}
