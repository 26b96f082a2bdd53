/*
 * A WinForms dialog that collects a package file path, user name, password and task identifier,
 * then uploads the file through RestAPIClient. The constructors lay out a three-column table; the
 * two overloads also pre-select a file, either from a given path or from bytes written to the temp
 * folder. SetFile fills the path and may prefill the task field from
 * DSGlobal.Instance.TaskIdentifiers. Send runs from the Send button, the Enter key (AcceptButton)
 * or a caller, and puts success or the error message into the outcome label instead of throwing.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace torbetra.DocumentsSubmitter.Views {
	/// <summary>
	/// Окно отправки пакета на REST-шлюз.
	/// </summary>
	public class SessionForm : Form {
		private readonly TextBox tbFile = new TextBox { Dock = DockStyle.Fill };
		private readonly TextBox tbUser = new TextBox { Dock = DockStyle.Fill };
		private readonly TextBox tbPassword = new TextBox { Dock = DockStyle.Fill, UseSystemPasswordChar = true };
		private readonly TextBox tbTask = new TextBox { Dock = DockStyle.Fill };
		private readonly Button btnBrowse = new Button { Text = "..." };
		private readonly Button btnSend = new Button { Text = "Отправить" };
		private readonly Label lblOutcome = new Label { Dock = DockStyle.Fill, AutoEllipsis = true };

		public SessionForm() {
			Text = "Отправка пакета";
			Width = 520;
			Height = 210;
			// Four input rows plus a bottom row, where the outcome label spans the caption and
			// edit columns and the Send button takes the third column.
			var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 5 };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
			AddRow(table, 0, "Пакет", tbFile, btnBrowse);
			AddRow(table, 1, "Пользователь", tbUser, null);
			AddRow(table, 2, "Пароль", tbPassword, null);
			AddRow(table, 3, "Задача", tbTask, null);
			table.Controls.Add(lblOutcome, 0, 4);
			table.SetColumnSpan(lblOutcome, 2);
			table.Controls.Add(btnSend, 2, 4);
			Controls.Add(table);
			AcceptButton = btnSend;

			btnBrowse.Click += (s, e) => {
				using (var ofd = new OpenFileDialog { Filter = "Пакет (*.zip)|*.zip|Все файлы (*.*)|*.*" })
					if (ofd.ShowDialog(this) == DialogResult.OK)
						SetFile(ofd.FileName);
			};
			btnSend.Click += (s, e) => Send();
		}

		/// <summary>
		/// Отправка пакета из файла (null — файл выбирает пользователь).
		/// </summary>
		public SessionForm(string packageFile) : this() {
			if (packageFile != null)
				SetFile(packageFile);
		}

		/// <summary>
		/// Отправка переданного отчета под именем name.
		/// </summary>
		public SessionForm(byte[] reportBytes, string name) : this() {
			// Path.GetFileName drops any directory part of name, so the file always lands in the
			// temp folder itself, and WriteAllBytes overwrites an existing file of that name.
			string file = Path.Combine(Path.GetTempPath(), string.IsNullOrEmpty(name) ? "report.xtdd" : Path.GetFileName(name));
			File.WriteAllBytes(file, reportBytes);
			SetFile(file);
		}

		public string FileName { get { return tbFile.Text; } }

		public string UserName { get { return tbUser.Text; } set { tbUser.Text = value; } }

		public string Password { get { return tbPassword.Text; } set { tbPassword.Text = value; } }

		public string TaskIdentifier { get { return tbTask.Text; } set { tbTask.Text = value; } }

		/// <summary>
		/// Итог последней отправки: сообщение об успехе или текст ошибки.
		/// </summary>
		public string Outcome { get { return lblOutcome.Text; } private set { lblOutcome.Text = value; } }

		private void SetFile(string file) {
			tbFile.Text = file;
			PackageInfo pi;
			// The key is the base name without extension: "C:\out\abc.zip" looks up "abc". On a
			// miss, the task field keeps its current text.
			if (DSGlobal.Instance.TaskIdentifiers.TryGetValue(Path.GetFileNameWithoutExtension(file), out pi))
				tbTask.Text = pi.TaskIdentifier;
		}

		public bool Send() {
			try {
				// Empty fields are passed on unchanged, so a missing file or bad credentials
				// surface only as a caught exception.
				new RestAPIClient(UserName, Password).UploadFile(FileName, TaskIdentifier);
				Outcome = string.Format("Пакет '{0}' отправлен.", Path.GetFileName(FileName));
				lblOutcome.ForeColor = System.Drawing.Color.DarkGreen;
				return true;
			} catch (Exception ex) {
				// Only the message is kept; the exception type and stack trace are dropped.
				Outcome = "Ошибка: " + ex.Message;
				lblOutcome.ForeColor = System.Drawing.Color.Red;
				return false;
			}
		}

		private static void AddRow(TableLayoutPanel table, int row, string caption, Control edit, Control button) {
			table.Controls.Add(new Label { Text = caption, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft }, 0, row);
			table.Controls.Add(edit, 1, row);
			if (button != null)
				table.Controls.Add(button, 2, row);
		}
	}
}
