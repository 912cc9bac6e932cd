namespace Mk.Common.Util {

    /** The data bindings of a component type T; the client names it (GveCharacterPreview, GveCombatState) and binds nothing yet. */
    public class MkBindings<T> {
    }
}
