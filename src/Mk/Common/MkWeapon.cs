namespace Mk.Common {
    /** A weapon or shield model a unit holds. */
    public class MkWeapon {
        public MkWeapon(string unityName) {
            UnityName = unityName;
        }

        public string UnityName { get; private set; }

        public bool IsShield { get { return UnityName.StartsWith("Shield"); } }

        public override string ToString() {
            return UnityName;
        }
    }
}
