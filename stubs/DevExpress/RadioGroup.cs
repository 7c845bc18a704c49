/*
 * Stand-in for DevExpress.XtraEditors.RadioGroup (commercial DevExpress WinForms library, not
 * served): a group of radio buttons on plain Windows Forms, one per item of Properties.Items, laid
 * out in Properties.Columns columns over the control's height. Only the members the Bootstrapper's
 * forms and UI actions use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class RadioGroup : Control
    {
        private readonly RepositoryItemRadioGroup properties;
        private readonly List<RadioButton> buttons = new List<RadioButton>();
        private int selectedIndex = -1;

        public RadioGroup()
        {
            properties = new RepositoryItemRadioGroup(this);
        }

        public RepositoryItemRadioGroup Properties { get { return properties; } }

        /// <summary>The index of the checked item; -1 if none is checked.</summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                int index = value >= 0 && value < properties.Items.Count ? value : -1;
                if (index == selectedIndex)
                {
                    return;
                }
                selectedIndex = index;
                for (int i = 0; i < buttons.Count; i++)
                {
                    buttons[i].Checked = i == index;
                }
            }
        }

        /// <summary>Creates one radio button per item.</summary>
        internal void OnItemsChanged()
        {
            if (properties.IsLoading)
            {
                return;
            }
            SuspendLayout();
            foreach (RadioButton button in buttons)
            {
                Controls.Remove(button);
                button.Dispose();
            }
            buttons.Clear();
            for (int i = 0; i < properties.Items.Count; i++)
            {
                int index = i;
                RadioButton button = new RadioButton();
                button.AutoCheck = false;
                button.Click += (sender, e) => SelectedIndex = index;
                buttons.Add(button);
                Controls.Add(button);
            }
            UpdateButtons();
            ResumeLayout();
        }

        /// <summary>Shows the items' texts and states, and lays the buttons out in columns.</summary>
        internal void UpdateButtons()
        {
            if (selectedIndex >= buttons.Count)
            {
                selectedIndex = -1;
            }
            int columnCount = Math.Max(properties.Columns, 1);
            int rowCount = Math.Max((buttons.Count + columnCount - 1) / columnCount, 1);
            int width = ClientSize.Width / columnCount;
            int height = Math.Max(ClientSize.Height / rowCount, 1);
            for (int i = 0; i < buttons.Count; i++)
            {
                RadioGroupItem item = properties.Items[i];
                RadioButton button = buttons[i];
                button.Text = item.Description;
                button.Enabled = item.Enabled;
                button.Checked = i == selectedIndex;
                button.Bounds = new Rectangle((i / rowCount) * width + 4, (i % rowCount) * height, width - 8, height);
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateButtons();
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>The settings of a radio group: its items and the number of columns.</summary>
    public class RepositoryItemRadioGroup : ISupportInitialize
    {
        private readonly RadioGroup owner;
        private readonly RadioGroupItemCollection items;
        private int columns;

        internal RepositoryItemRadioGroup(RadioGroup owner)
        {
            this.owner = owner;
            items = new RadioGroupItemCollection(owner);
        }

        public RadioGroupItemCollection Items { get { return items; } }

        public int Columns
        {
            get { return columns; }
            set { columns = value; owner.UpdateButtons(); }
        }

        internal bool IsLoading { get; private set; }

        public void BeginInit()
        {
            IsLoading = true;
        }

        public void EndInit()
        {
            IsLoading = false;
            owner.OnItemsChanged();
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>One choice of a radio group.</summary>
    public class RadioGroupItem
    {
        private bool enabled = true;

        public RadioGroupItem(object value, string description)
        {
            Value = value;
            Description = description;
        }

        public object Value { get; private set; }

        public string Description { get; private set; }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; Changed(); }
        }

        internal RadioGroup Owner { get; set; }

        private void Changed()
        {
            if (Owner != null)
            {
                Owner.UpdateButtons();
            }
        }
    }

    public class RadioGroupItemCollection : IEnumerable<RadioGroupItem>
    {
        private readonly List<RadioGroupItem> items = new List<RadioGroupItem>();
        private readonly RadioGroup owner;

        internal RadioGroupItemCollection(RadioGroup owner)
        {
            this.owner = owner;
        }

        public int Count { get { return items.Count; } }

        public RadioGroupItem this[int index] { get { return items[index]; } }

        public void AddRange(RadioGroupItem[] newItems)
        {
            foreach (RadioGroupItem item in newItems)
            {
                item.Owner = owner;
                items.Add(item);
            }
            owner.OnItemsChanged();
        }

        public IEnumerator<RadioGroupItem> GetEnumerator() { return items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }
}
