/*
 * Shows a scene object as a box in an AddFlow diagram, with one labelled pin for each exposed
 * SceneRef property, stacked under the title. The constructor registers the node, builds the pins
 * by reflection, sizes the box from its text and pin count, then places the box and its pins. Pins
 * must exist before layout because the height depends on how many there are. When the wrapped
 * object changes its active state, the node restyles itself through the AddFlow control.
 */
using System;
using System.Collections.Generic;
using PrisaZo.Scenes;
using Lassalle.Flow;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using PrisaZo.Scenes.Attributes;
using PrisaZo.Media;

namespace PrisaZo.Gui
{
  public class DrawableNode : Node
  {
    private delegate void SetActivePathDelegate(bool iOnPath);
    protected ADrawable mWrapped;
    private float mTextHeight;
    private List<ScenePin> mChildScenePins = new List<ScenePin>();

    protected DrawableNode(AddFlow iAddFlow, string iName, ADrawable iScene, float iX, float iY)
    {
      mWrapped = iScene;
      mWrapped.ActiveStateChange += new ADrawable.StateChange(mWrapped_ActiveStateChange);

      // The node joins the diagram before its pins are made, since AddScenePins passes this node's
      // AddFlow to each ScenePin.
      iAddFlow.Nodes.Add(this);
      AddScenePins();
      DoLayout(iName);
      SetLocation(iX, iY);
    }

    /// <summary>
    /// Texture objects get the TextureNode subclass, which also takes the image index; everything
    /// else gets a plain node.
    /// </summary>
    public static DrawableNode GetNode(AddFlow iAddFlow, int iImageIndex, string iName, ADrawable iScene, float iX, float iY)
    {
      ATexture t = iScene as ATexture;
      if (t != null)
        return new TextureNode(iAddFlow, iImageIndex, iName, t, iX, iY);
      return new DrawableNode(iAddFlow, iName, iScene, iX, iY);
    }

    public void UpdatePins()
    {
      foreach (ScenePin s in mChildScenePins)
        s.UpdateLink();
    }

    #region Properties
    public ADrawable Wrapped { get { return mWrapped; } }
    public bool IsReady { get { return mWrapped.IsReady; } }
    public bool OnActivePath { get { return mWrapped.IsActive; } }
    /// <summary>
    /// Hides the base ZOrder so that the pins and their outgoing links move to the same layer as
    /// the box. Only calls made through a DrawableNode reference reach this setter.
    /// </summary>
    public new int ZOrder
    {
      get { return base.ZOrder; }
      set
      {
        base.ZOrder = value;
        for (int i = 0; i < mChildScenePins.Count; i++)
        {
          mChildScenePins[i].ZOrder = value;
          for (int a = 0; a < mChildScenePins[i].OutLinks.Count; a++)
            mChildScenePins[i].OutLinks[a].ZOrder = value;
        }
      }
    }
    #endregion

    private void mWrapped_ActiveStateChange(ADrawable iSender, bool iValue)
    {
      // SetActivePath is posted asynchronously through the AddFlow control rather than run on the
      // thread that raised the event.
      AddFlow.BeginInvoke(new SetActivePathDelegate(SetActivePath), new object[] { iValue });
    }
    protected virtual void SetActivePath(bool iOnPath)
    {
      if (iOnPath)
      {
        DashStyle = DashStyle.Solid;
        DrawWidth = 2;
        FillColor = Color.FromArgb(210, 40, 40, 255);
        GradientColor = Color.FromArgb(170, 255, 255, 255);
      }
      else
      {
        DashStyle = DashStyle.Dash;
        DrawWidth = 1;
        FillColor = Color.FromArgb(180, 40, 40, 255);
        GradientColor = Color.FromArgb(140, 255, 255, 255);
      }
    }

    private void DoLayout(string iText)
    {
      XSizeable = false;
      YSizeable = false;
      Logical = false;
      InLinkable = true;
      OutLinkable = false;
      HighlightChildren = false;
      Shape.Style = (ShapeStyle)31;
      Gradient = true;
      FillColor = Color.FromArgb(180, 40, 40, 255);
      GradientColor = Color.FromArgb(140, 255, 255, 255);
      DrawColor = Color.Black;
      DashStyle = DashStyle.Dash;
      Alignment = (Alignment)6;
      TextMargin = new Size(0, 0);
      LabelEdit = false;
      Text = iText;
      AutoSize = (AutoSize)3;
      // Auto-size first measures the title on one line, and each 74 units of that width count as
      // one more line, e.g. a width of 150 gives (int)(1 + 2.03) = 3 lines.
      int lines = Math.Max(1, (int)(1 + Size.Width / 74));

      mTextHeight = lines * Size.Height;
      AutoSize = AutoSize.None;
      TextMargin = new Size(7, 7);

      // Width is fixed at 88. Height is the larger of title + 21 and title + 9 + 20 per pin, e.g.
      // a 15-high title with two pins gives max(36, 64) = 64.
      Size = new SizeF(88, Math.Max(mTextHeight + 21, 9 + mTextHeight + 20 * mChildScenePins.Count));
    }

    public void SetLocation(float iX, float iY)
    {
      Location = new PointF(iX, iY);
      for (int i = 0; i < mChildScenePins.Count; i++)
      {
        // Pins start below the 7-unit margin and the title, 20 apart and inset 5 on each side.
        // This needs the Rect and mTextHeight that DoLayout sets.
        mChildScenePins[i].Location = new PointF(Rect.Left + 5, Rect.Top + 7 + mTextHeight + i * 20);
        mChildScenePins[i].Size = new SizeF(Rect.Width - 10, 16);
      }
    }

    void AddScenePins()
    {
      // Only properties that carry ExposedPropertyAttribute and are typed as SceneRef or a
      // subclass get a pin, labelled with the first attribute's FriendlyName. Pins stack in the
      // order GetProperties returns.
      foreach (PropertyInfo p in mWrapped.GetType().GetProperties())
      {
        object[] atts = p.GetCustomAttributes(typeof(ExposedPropertyAttribute), false);
        if (atts.Length > 0 && typeof(SceneRef).IsAssignableFrom(p.PropertyType))
        {
          ExposedPropertyAttribute a = (ExposedPropertyAttribute)atts[0];
          ScenePin pin = new ScenePin(AddFlow, this, (SceneRef)p.GetValue(mWrapped, null));
          pin.Text = a.FriendlyName;
          pin.Parent = this;
          mChildScenePins.Add(pin);
        }
      }
    }
  }
}
