/*
 * Shows a ribbon control in the "Plux.ToolStrip" slot, with one tab for each slot passed to
 * SetCreateBehavior and one button for each plug type registered in that slot. Buttons are grouped
 * by the group name of their menu item, and clicking one plugs its plug type into the slot. The
 * slot's Registered and Deregistered events add and remove buttons as plug types come and go.
 * menuItems keeps each parsed menu item so RemoveItem can find its group again. A Windows tab,
 * added once, arranges the children of the form captured in Toolbar_Plugged. A popup button offers
 * Exit, which shuts the runtime down.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using Plux;
using Plux.Framework;
using mRibbon;


[Extension("HotRibbon", Singleton = true)]
[Plug("Plux.ToolStrip", OnPlugged = "Toolbar_Plugged")]
class HotRibbon : RibbonControl, IToolStrip
{
	/// <summary>
	/// Holds the parsed menu item for each plug type that has a button. RemoveItem reads the group
	/// name from here, and CreateItem throws if the same plug type is added twice.
	/// </summary>
	Dictionary<PlugTypeInfo, MenuItemInfo> menuItems =
		new Dictionary<PlugTypeInfo, MenuItemInfo>();
	/// <summary>
	/// Holds one tab per slot; SetCreateBehavior returns early for a slot that is already here.
	/// </summary>
	Dictionary<SlotInfo, TabInfo> tabs = new Dictionary<SlotInfo, TabInfo>();
	/// <summary>
	/// Makes the first SetCreateBehavior call add the Windows tab, and keeps later calls from
	/// adding it again.
	/// </summary>
	bool hasWindowItemsCreated = false;
	/// <summary>
	/// Stays null until Toolbar_Plugged runs, so every window button checks it before use.
	/// </summary>
	private System.Windows.Forms.Form _mdiContainer;
	private Image _unknownIcon;

	public HotRibbon()
	{
		// This icon is used when a menu item names no image or its icon fails to load.
		using (var imageStream = this.GetType().Assembly.
			GetManifestResourceStream("unknown.ico"))
				_unknownIcon = Image.FromStream(imageStream);
		SuspendLayout();
		Dock = DockStyle.Fill;

		var popupImage = Image.FromStream(GetType().Assembly.GetManifestResourceStream("popupbtn_default.png"));

		// The popup tab carries its image in Tag rather than showing any text.
		var popupButton = new RibbonTab
			{
				Tag = popupImage
			};
		this.Controls.Add(popupButton);
		PopupClicked += OnPopupClicked;

		ResumeLayout ();
	}

	void exitButton_Click (object sender, EventArgs e)
	{
		Runtime.Shutdown ();
	}

	void OnPopupClicked (object sender)
	{
		var menu = new ContextMenu();

		menu.MenuItems.Add ("Exit", exitButton_Click);
		menu.Show (sender as Control, new Point (30, 20));
	}

	#region IToolStrip Member
	public Control Control
	{
		get { return this; }
	}

	public void SetCreateBehavior (SlotInfo slot, PlugTypeHandler itemHandler)
	{
		if (tabs.ContainsKey (slot))
			return;
		TabInfo tabInfo = new TabInfo
		{
			Tab = new RibbonTab
			{
				Text = "View",
				UseVisualStyleBackColor = true
			},
			ItemHandler = itemHandler
		};
		this.Controls.Add(tabInfo.Tab);
		// Moves the new tab to index 0 of the control collection instead of leaving it at the end.
		this.Controls.SetChildIndex(tabInfo.Tab, 0);
		tabs.Add (slot, tabInfo);

		if (!hasWindowItemsCreated) {
			hasWindowItemsCreated = true;
			CreateWindowItems ();
		}

		slot.Registered += Registered;
		slot.Deregistered += Deregistered;
		// Plug types registered before the handlers were attached get their buttons here, and
		// later ones arrive through Registered.
		foreach (PlugTypeInfo plugType in slot.RegisteredPlugTypeInfos)
			CreateItem (itemHandler (plugType), slot, plugType);
	}

	/// <summary>
	/// The slot must have been set up before, or the dictionary lookup throws. Its plug types leave
	/// menuItems with the tab, so the slot can be set up again.
	/// </summary>
	public void RemoveCreateBehavior (SlotInfo slot)
	{
		slot.Registered -= Registered;
		slot.Deregistered -= Deregistered;
		foreach (PlugTypeInfo plugType in slot.RegisteredPlugTypeInfos)
			menuItems.Remove (plugType);
		TabInfo tabInfo = tabs[slot];
		Controls.Remove(tabInfo.Tab);
		tabs.Remove (slot);
	}

	void Registered (object sender, RegisterEventArgs args)
	{
		// The slot's item handler turns the plug type into the string that MenuItemInfo parses.
		TabInfo tabInfo = tabs[args.SlotInfo];
		CreateItem (tabInfo.ItemHandler(args.PlugTypeInfo), args.SlotInfo, args.PlugTypeInfo);
	}

	void Deregistered (object sender, RegisterEventArgs args)
	{
		RemoveItem (args.SlotInfo, args.PlugTypeInfo);
	}

	void CreateItem (string menuItemString, SlotInfo slot, PlugTypeInfo plugType)
	{
		MenuItemInfo menuItem = new MenuItemInfo (menuItemString);
		menuItems.Add (plugType, menuItem);

		Image image = _unknownIcon;
		// The image names a manifest resource in the plug type's own assembly, not in this one.
		// Any failure logs an error and keeps the unknown icon.
		if (menuItem.Image != null && menuItem.Image.Length>0) {
			Type type = plugType.ExtensionTypeInfo.Type;
			using (Stream stream = type.Assembly.GetManifestResourceStream (menuItem.Image))
				try {
					using (Icon icon = new Icon (stream, 64, 64))
						image = icon.ToBitmap();
				} catch {
					Runtime.GetExtensionInfo (this).LogEvent (new LogEventArgs (
						MessageType.Error, VerbosityLevel.Minimum,
						"Couldn't load icon for action {0}", menuItem.Name));
				}
		}

		TabInfo tabInfo = tabs[slot];
		RibbonGroup group = null;
		// Groups are looked up by control name, so items with Group "&Edit" share one group named
		// "Edit".
		if (!tabInfo.Tab.Controls.ContainsKey(GetGroupName(menuItem)))
		{
			// Create new group.
			group = new RibbonGroup
			{
				Dock = DockStyle.Left,
				AutoSize = true,
				Name = GetGroupName(menuItem)
			};
			tabInfo.Tab.Controls.Add (group);
		}
		else
		{
			group = tabInfo.Tab.Controls[GetGroupName(menuItem)] as RibbonGroup;
		}

		// The group is null when a control with that name exists but is not a RibbonGroup. Then no
		// button is added, although menuItems still holds the entry.
		if (group != null)
		{
			RibbonButton button = new RibbonButtonEx
			{
				AutoSize = true,
				Dock = DockStyle.Right,
				Name = plugType.ExtensionTypeInfo.Name,
				Text = menuItem.Name,
				Image = image,
				TextAlign = ContentAlignment.BottomCenter,
				PlugType = plugType,
				Slot = slot
			};
			button.Click += Button_Clicked;
			group.Controls.Add (button);
		}
	}

	void RemoveItem (SlotInfo slot, PlugTypeInfo plugType)
	{
		MenuItemInfo menuItem = menuItems[plugType];
		menuItems.Remove (plugType);
		TabInfo tabInfo = tabs[slot];
		RibbonGroup group = (RibbonGroup)tabInfo.Tab.Controls
			[GetGroupName(menuItem)];
		group.Controls.RemoveByKey (plugType.ExtensionTypeInfo.Name);
		// An empty group is dropped, and a later CreateItem builds it again.
		if (group.Controls.Count == 0)
			tabInfo.Tab.Controls.Remove (group);
	}
	#endregion

	public void Toolbar_Plugged(object s, PlugEventArgs args)
	{
		// The cast throws if the extension that owns the slot is not a Form.
		_mdiContainer = (Form)args.SlotInfo.ExtensionInfo.Object;
	}

	// Ad hoc way to create SystemMenu-actions
	private void CreateWindowItems()
	{
		var windowTab = new RibbonTab
		{
			Text = "Windows",
			UseVisualStyleBackColor = true
		};

		var actions = new RibbonGroup
		{
			Dock = DockStyle.Left,
			AutoSize = true,
			Name = "Actions"
		};

		actions.Controls.Add(CreateWindowButton("Cascade",
			"window2.ico", (sender, e) =>
			{
				if (_mdiContainer != null)
					_mdiContainer.LayoutMdi(MdiLayout.Cascade);
			}));

		actions.Controls.Add(CreateWindowButton("Tile horizontally",
			"window3.ico", (sender, e) =>
			{
				if (_mdiContainer != null)
					_mdiContainer.LayoutMdi(MdiLayout.TileHorizontal);
			}));

		actions.Controls.Add(CreateWindowButton("Tile vertically",
			"window3.ico", (sender, e) =>
			{
				if (_mdiContainer != null)
					_mdiContainer.LayoutMdi(MdiLayout.TileVertical);
			}));

		actions.Controls.Add(CreateWindowButton("Minimize all",
			"window1.ico", (sender, e) =>
			{
				if (_mdiContainer != null)
				{
					foreach (var child in _mdiContainer.MdiChildren)
					{
						// Only children that allow minimizing are minimized, and ArrangeIcons then
						// lines up the minimized ones.
						if (child.MinimizeBox)
							child.WindowState = FormWindowState.Minimized;
					}
					_mdiContainer.LayoutMdi(MdiLayout.ArrangeIcons);
				}
			}));

		actions.Controls.Add(CreateWindowButton("Restore all",
			"window1.ico", (sender, e) =>
			{
				if (_mdiContainer != null)
				{
					foreach (var child in _mdiContainer.MdiChildren)
					{
						child.WindowState = FormWindowState.Normal;
					}
				}
			}));


		windowTab.Controls.Add(actions);
		this.Controls.Add(windowTab);
	}

	public void OnReleased()
	{
		Hide();
	}

	private RibbonButton CreateWindowButton(string text, string icon, EventHandler onClick)
	{
		var button = new RibbonButton
		{
			AutoSize = true,
			Dock = DockStyle.Right,
			Text = text,
			TextAlign = ContentAlignment.BottomCenter
		};

		button.Click += onClick;

		var imageStream = this.GetType().Assembly.GetManifestResourceStream(icon);
		try
		{
			button.Image = new Icon(imageStream, 64, 64).ToBitmap();
		}
		finally
		{
			// The stream is disposed even when loading the icon throws; the exception still
			// propagates to the caller.
			imageStream.Dispose();
		}

		return button;
	}

	static string GetGroupName (MenuItemInfo menuItem)
	{
		// A missing group falls back to "Shortcuts". Only the first '&' is removed, so "&&A"
		// becomes "&A".
		string group = menuItem.Group ?? "Shortcuts";
		int index = group.IndexOf('&');
		if (index > -1)
			group = group.Remove (index, 1);
		return group;
	}

	static void Button_Clicked (object sender, EventArgs e)
	{
		// Only buttons made by CreateItem carry this handler, so the cast holds for them.
		RibbonButtonEx button = (RibbonButtonEx)sender;
		button.Slot.Plug (button.PlugType);
	}
}
