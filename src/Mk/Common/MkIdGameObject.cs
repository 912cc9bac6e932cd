namespace Mk.Common {
    /** The game object behind a unit's id (MkGameAction2AddUnit.UnitId). */
    public static class MkIdGameObject {
        extension(MkId id) {
            public MkGameObject GameObject { get { return MkGameObject.Find(id); } }
        }
    }
}
