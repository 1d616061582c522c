/*
 * Base for gameplay items: Initialize stores the ItemData that subclasses read, and TurnGhost does
 * nothing unless overridden.
 */
namespace FennoRo.GamePlay {
	public abstract class Item {
		public ItemData ItemData {
			get; private set;
		}

		protected Item() {}

		public virtual void Initialize(ItemData itemData) {
			ItemData = itemData;
		}

		public virtual void TurnGhost() { }
	}
}
