using System;
using System.Collections.Generic;

namespace nsoftware.core {
	/// <summary>
	/// One registered menu command of CShellMenu: its own verb, the verb of its parent (empty for a
	/// top-level command) and how Explorer shows it. SubItems is refilled from the registered list
	/// when Explorer initializes a top-level command.
	/// </summary>
	internal class CMenuItem {
		private readonly string ownVerb;
		private readonly string parentVerb;
		private string caption = "";
		private string icon = "";
		private string tooltip = "";
		private int flags = 0;
		private bool enabled = true;
		private bool visible = true;

		internal List<CMenuItem> SubItems = new List<CMenuItem>();

		internal CMenuItem(string verb, string parentVerb) {
			this.ownVerb = verb ?? "";
			this.parentVerb = parentVerb ?? "";
		}

		internal string GetOwnVerb() {
			return ownVerb;
		}

		internal string GetParentVerb() {
			return parentVerb;
		}

		/// <summary>
		/// The verb in the form RegisterMenuItem and UnregisterMenuItem take: "parent::verb" for a
		/// subitem, the own verb for a top-level command.
		/// </summary>
		internal string GetVerb() {
			return parentVerb.Length == 0 ? ownVerb : parentVerb + "::" + ownVerb;
		}

		internal string GetCaption() {
			return caption;
		}

		internal void SetCaption(string value) {
			caption = value ?? "";
		}

		internal string GetIcon() {
			return icon;
		}

		internal void SetIcon(string value) {
			icon = value ?? "";
		}

		internal string GetTooltip() {
			return tooltip;
		}

		/// <summary>
		/// EXPCMDFLAGS of the command; the subcommand flags are set by CShellMenu itself.
		/// </summary>
		internal int GetFlags() {
			return flags;
		}

		internal void SetFlags(int value) {
			flags = value;
		}

		internal bool GetEnabled() {
			return enabled;
		}

		internal void SetEnabled(bool value) {
			enabled = value;
		}

		internal bool GetVisible() {
			return visible;
		}

		internal void SetVisible(bool value) {
			visible = value;
		}

		/// <summary>
		/// A copy with the same verbs and display values; the copy has no subitems of its own.
		/// </summary>
		internal CMenuItem Clone() {
			CMenuItem clone = new CMenuItem(ownVerb, parentVerb);
			clone.caption = caption;
			clone.icon = icon;
			clone.tooltip = tooltip;
			clone.flags = flags;
			clone.enabled = enabled;
			clone.visible = visible;
			return clone;
		}
	}
}
