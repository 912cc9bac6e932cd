namespace Mk.Common.Serializer {

    /** The serialized fields of a component; the client names it (GveCharacterPreview, GveCombatState) and serializes nothing yet. */
    public class MkFields {
    }
}
