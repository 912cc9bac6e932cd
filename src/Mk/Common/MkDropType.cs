namespace Mk.Common {
    /** An orb's grade: the grade of the item it becomes. */
    public enum MkDropType {
        DropType1 = 1,
        DropType2 = 2,
        DropType3 = 3,
    }
}
