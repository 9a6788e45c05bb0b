using System;

namespace nsoftware.core {
	/// <summary>
	/// One of the ten overlay icon slots of CShellOverlays: the icon file and index shown, whether
	/// the slot is in use, and its priority among the icons Explorer may show. Every change is
	/// passed to the owner, which publishes the enabled slots while it is active.
	/// </summary>
	internal class COverlayIcon {
		private readonly CShellOverlays owner;
		private bool enabled = false;
		private string iconPath = "";
		private int iconIndex = -1;
		private int priority = 0;

		internal COverlayIcon(CShellOverlays owner) {
			this.owner = owner;
		}

		internal bool GetEnabled() {
			return enabled;
		}

		internal void SetEnabled(bool value) {
			enabled = value;
			owner.IconChanged(this);
		}

		internal string GetIconPath() {
			return iconPath;
		}

		internal void SetIconPath(string value) {
			iconPath = value ?? "";
			owner.IconChanged(this);
		}

		internal int GetIconIndex() {
			return iconIndex;
		}

		internal void SetIconIndex(int value) {
			iconIndex = value;
			owner.IconChanged(this);
		}

		internal int GetPriority() {
			return priority;
		}

		internal void SetPriority(int value) {
			priority = value;
			owner.IconChanged(this);
		}

		/// <summary>
		/// A copy with the same values and owner; changing it does not change this slot.
		/// </summary>
		internal COverlayIcon Clone() {
			COverlayIcon clone = new COverlayIcon(owner);
			clone.enabled = enabled;
			clone.iconPath = iconPath;
			clone.iconIndex = iconIndex;
			clone.priority = priority;
			return clone;
		}
	}
}
