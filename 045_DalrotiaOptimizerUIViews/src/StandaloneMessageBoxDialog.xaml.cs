/*
 * A WPF window that exposes showing, hiding, closing, positioning, owner and data context through
 * the IShow, IHasOwner and IHasDataContext interfaces, so callers can drive it without referencing
 * Window. Unity injects the container, and the data context is set from it.
 */
using System.Windows;
using Dalrotia.Optimizer.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Views
{
  public partial class StandaloneMessageBoxDialog : Window, IShow, IHasDataContext, IHasOwner
  {
    [Dependency]
    public IUnityContainer Container
    {
      set { this.SetDataContext(value); }
    }

    public StandaloneMessageBoxDialog()
    {
      InitializeComponent();
    }

    /// <summary>
    /// For a non-Window argument, 'as' yields null, which clears Owner instead of throwing.
    /// </summary>
    public void SetOwner(object owner)
    {
      Owner = owner as Window;
    }

    /// <summary>
    /// These members are explicit, so this.Show() resolves to Window.Show rather than recursing
    /// into IShow.Show.
    /// </summary>
    void IShow.Show()
    {
      this.Show();
    }

    void IShow.Hide()
    {
      this.Hide();
    }

    /// <summary>
    /// This returns the dialog result from Window.ShowDialog and blocks until the window closes.
    /// </summary>
    bool? IShow.ShowDialog()
    {
      return this.ShowDialog();
    }

    void IShow.Close()
    {
      this.Close();
    }

    double IShow.Top
    {
      get { return Top; }
      set { Top = value; }
    }

    double IShow.Left
    {
      get { return Left; }
      set { Left = value; }
    }

    object IHasDataContext.DataContext { get { return DataContext; } set { DataContext = value; } }
  }
}
