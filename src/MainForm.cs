/// <summary>
/// A Windows Forms window with three buttons in a 284×262 client area. The top button (button2)
/// calls App.Start and button1 calls App.Stop. Dispose releases the component container when
/// disposing.
/// </summary>
public sealed class MainForm : System.Windows.Forms.Form
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Button button2;
    private System.Windows.Forms.Button button3;

    public MainForm()
    {
        InitializeComponent();
    }

    private void button1_Click(object sender, System.EventArgs e)
    {
        App.Stop();
    }

    private void button2_Click(object sender, System.EventArgs e)
    {
        App.Start();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.button1 = new System.Windows.Forms.Button();
        this.button2 = new System.Windows.Forms.Button();
        this.button3 = new System.Windows.Forms.Button();
        this.SuspendLayout();
        // 
        // button1
        // 
        this.button1.Location = new System.Drawing.Point(89, 56);
        this.button1.Name = StringTable.Resolve(-1508947488);
        this.button1.Size = new System.Drawing.Size(75, 58);
        this.button1.TabIndex = 0;
        this.button1.Text = StringTable.Resolve(-1508947498);
        this.button1.UseVisualStyleBackColor = true;
        this.button1.Click += new System.EventHandler(this.button1_Click);
        // 
        // button2
        // 
        this.button2.Location = new System.Drawing.Point(89, 12);
        this.button2.Name = StringTable.Resolve(-1508947510);
        this.button2.Size = new System.Drawing.Size(75, 38);
        this.button2.TabIndex = 1;
        this.button2.Text = StringTable.Resolve(-1508947656);
        this.button2.UseVisualStyleBackColor = true;
        this.button2.Click += new System.EventHandler(this.button2_Click);
        // 
        // button3
        // 
        this.button3.Location = new System.Drawing.Point(89, 147);
        this.button3.Name = StringTable.Resolve(-1508947667);
        this.button3.Size = new System.Drawing.Size(75, 23);
        this.button3.TabIndex = 2;
        this.button3.Text = StringTable.Resolve(-1508947677);
        this.button3.UseVisualStyleBackColor = true;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(284, 262);
        this.Controls.Add(this.button3);
        this.Controls.Add(this.button2);
        this.Controls.Add(this.button1);
        this.Name = StringTable.Resolve(-1508947695);
        this.Text = StringTable.Resolve(-1508947695);
        this.ResumeLayout(false);
    }
}
