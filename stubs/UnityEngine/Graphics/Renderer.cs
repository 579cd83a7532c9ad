// Stand-in for Unity's Renderer (engine stand-in): a component that holds its materials and an enabled flag; draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        bool isEnabled = true;
        // Replaced, never changed in place, so a clone that copied the reference cannot see later changes.
        Material[] slots = new Material[0];

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public Material sharedMaterial
        {
            get { return slots.Length > 0 ? slots[0] : null; }
            set { SetSlot(0, value); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])slots.Clone(); }
            set { slots = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // The renderer's own copy of its first material, made on first use as Unity does; changing it changes only
        // this renderer. A renderer with no material gets a blank one of its own.
        public Material material
        {
            get
            {
                if (slots.Length == 0 || slots[0] == null)
                    SetSlot(0, Material.CreateInstance(null, this));
                else if (!slots[0].IsInstanceOf(this))
                    SetSlot(0, Material.CreateInstance(slots[0], this));
                return slots[0];
            }
            set { SetSlot(0, value); }
        }

        // The renderer's own copies of all its materials (see material).
        public Material[] materials
        {
            get
            {
                var copy = (Material[])slots.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    if (copy[i] != null && !copy[i].IsInstanceOf(this))
                        copy[i] = Material.CreateInstance(copy[i], this);
                }
                slots = copy;
                return (Material[])copy.Clone();
            }
        }

        void SetSlot(int index, Material value)
        {
            var copy = new Material[System.Math.Max(slots.Length, index + 1)];
            System.Array.Copy(slots, copy, slots.Length);
            copy[index] = value;
            slots = copy;
        }
    }
}
