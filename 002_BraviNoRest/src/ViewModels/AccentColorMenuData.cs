/*
 * Represents one entry in the accent color menu: a name and a brush to show, plus a command that
 * switches the running application to the default accent with this Name while keeping the current
 * theme.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using MahApps.Metro;
using ReactiveUI;
using ReactiveUI.Xaml;


namespace BraviNo.Rest.ViewModels
{
  public class AccentColorMenuData
  {
    private ICommand changeAccentCommand;

    public ICommand ChangeAccentCommand
    {
      get
      {
        // The command is created on the first read and cached. The argument passed when it runs is
        // ignored.
        if (this.changeAccentCommand == null)
        {
          var command = new ReactiveCommand();
          command.Subscribe(arg => ChangeAccent(arg));
          this.changeAccentCommand = command;
        }
        return this.changeAccentCommand;
      }
    }

    public Brush ColorBrush { get; set; }

    public string Name { get; set; }

    private void ChangeAccent(object sender)
    {
      var theme = ThemeManager.DetectTheme(System.Windows.Application.Current);
      // First throws if no default accent has this Name.
      var accent = ThemeManager.DefaultAccents.First(x => x.Name == this.Name);
      ThemeManager.ChangeTheme(System.Windows.Application.Current, accent, theme.Item1);
    }
  }
}
