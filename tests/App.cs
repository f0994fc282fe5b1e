using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program in a fresh temporary folder, made its current folder as the program expects; Form1
/// is started as Program starts it and driven through its own event handlers.
/// </summary>
sealed class App : IDisposable
{
	readonly string old_dir = Environment.CurrentDirectory;
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "cards-" + Guid.NewGuid().ToString("N"));
	public Form1 Form;

	public App(params (string name, string text)[] files)
	{
		Directory.CreateDirectory(Dir);
		Environment.CurrentDirectory = Dir;
		foreach (var (name, text) in files)
		{
			Write(name, text);
		}
	}

	public void Write(string name, string text)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Dir, name)));
		File.WriteAllText(Path.Combine(Dir, name), text);
	}

	public string Read(string name) => File.ReadAllText(Path.Combine(Dir, name)).Replace("\r\n", "\n");

	public Form1 Start()
	{
		ApplicationConfiguration.Initialize();
		Form = new Form1();
		Form.Show();
		Pump();
		return Form;
	}

	public void Close()
	{
		if (Form == null) return;
		Form.Close();
		Form.Dispose();
		Form = null;
		Pump();
	}

	public void Dispose()
	{
		Close();
		Environment.CurrentDirectory = old_dir;
		Directory.Delete(Dir, true);
	}

	public static void Pump(int ms = 50)
	{
		var end = DateTime.Now.AddMilliseconds(ms);
		do { Application.DoEvents(); Thread.Sleep(5); } while (DateTime.Now < end);
	}

	/// <summary>Pumps messages until the condition holds, failing after the timeout.</summary>
	public static void WaitFor(Func<bool> condition, int seconds = 30)
	{
		var end = DateTime.Now.AddSeconds(seconds);
		while (!condition())
		{
			Assert.True(DateTime.Now < end, "timed out");
			Pump(20);
		}
	}

	/// <summary>
	/// Answers the next modal dialog that the program opens: a timer finds the dialog's form and
	/// hands it to answer, which fills it in and presses one of its buttons.
	/// </summary>
	public static void OnDialog(Action<Form> answer)
	{
		var timer = new System.Windows.Forms.Timer { Interval = 100 };
		timer.Tick += (sender, e) =>
		{
			foreach (Form form in Application.OpenForms)
			{
				if (form.Modal)
				{
					timer.Stop();
					answer(form);
					return;
				}
			}
		};
		timer.Start();
	}

	public static T Find<T>(Control parent, Func<T, bool> match) where T : Control
	{
		foreach (Control c in parent.Controls)
		{
			if (c is T t && match(t)) return t;
			var inner = Find(c, match);
			if (inner != null) return inner;
		}
		return null;
	}

	public static void Press(Form dialog, string button) => Find<Button>(dialog, b => b.Text == button).PerformClick();

	/// <summary>A mouse click on a control, which raises its MouseClick event.</summary>
	public static void MouseClick(Control control) =>
		typeof(Control).GetMethod("OnMouseClick", Any).Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });

	/// <summary>Answers the next file dialog with the given path.</summary>
	public static void ChooseFile(string path) => OnDialog(d =>
	{
		Find<ComboBox>(d, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
		Press(d, "Open");
	});

	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	public object Call(string name, params object[] args) => typeof(Form1).GetMethod(name, Any).Invoke(Form, args);
	public T Get<T>(string name) => (T)typeof(Form1).GetField(name, Any).GetValue(Form);
	public void Set(string name, object value) => typeof(Form1).GetField(name, Any).SetValue(Form, value);

	public string Phase => Get<string>("phase");
	public ListBox ListBox => Get<ListBox>("listBox");
	public data_block Card => Get<data_block>("current_block");

	public void Key(Keys keys) => Call("WM_KEYDOWN", Form, new KeyEventArgs(keys));
	public void ListKey(Keys keys) => Call("list_keydown", Form, new KeyEventArgs(keys));
	/// <summary>Paints the card, as the user sees it before clicking, then clicks.</summary>
	public void Click(MouseButtons button, int x = 100, int y = 300)
	{
		Form.Refresh();
		Call("WM_CLICK", Form, new MouseEventArgs(button, 1, x, y, 0));
	}

	/// <summary>Clicks the menu item with the given text, after showing the menu as the pointer does.</summary>
	public void Menu(string text)
	{
		Call("WM_MOVE", Form, new MouseEventArgs(MouseButtons.None, 0, 100, 5, 0));
		Menu(Get<MenuStrip>("menuStrip").Items, text).PerformClick();
	}

	static ToolStripItem Menu(ToolStripItemCollection items, string text)
	{
		foreach (ToolStripItem item in items)
		{
			if (item.Text == text) return item;
			var inner = item is ToolStripMenuItem menu ? Menu(menu.DropDownItems, text) : null;
			if (inner != null) return inner;
		}
		return null;
	}

	/// <summary>Draws the form's card, as WM_PAINT draws it on the screen, into a bitmap.</summary>
	public System.Drawing.Bitmap Render()
	{
		var bitmap = new System.Drawing.Bitmap(Form.ClientSize.Width, Form.ClientSize.Height);
		using (var g = System.Drawing.Graphics.FromImage(bitmap))
		{
			g.Clear(Global.backColor);
			Call("WM_PAINT", Form, new PaintEventArgs(g, Form.ClientRectangle));
		}
		return bitmap;
	}

	/// <summary>Selects the file in the list and opens it with Enter.</summary>
	public void Open(string name)
	{
		ListBox.SelectedItem = name;
		ListKey(Keys.Enter);
	}
}
