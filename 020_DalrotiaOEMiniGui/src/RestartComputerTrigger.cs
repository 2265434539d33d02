/*
 * Asks the user in a Yes/No warning dialog whether to restart the computer and, only when they
 * choose Yes, dispatches a restart-request notification through the injected message broker.
 */
using System.Windows;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.MiniGui.Properties;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.MiniGui;

public class RestartComputerTrigger : IRestartComputerTrigger
{
    private readonly IMessageBroker messageBroker;

    public RestartComputerTrigger(IMessageBroker messageBroker)
    {
        this.messageBroker = messageBroker;
    }

    public void InitiateRestart(string restartComputerQuestion)
    {
        if (AskUserToRestartComputer() == UserAnswer.DoRestart)
        {
            SendRestartComputerMessage();
        }
    }

    private UserAnswer AskUserToRestartComputer()
    {
        var question = ResourcesEvreBexMiniGui.ResourceManager.GetString("restartComputerQuestion");
        var userAnswer = MessageBox.Show(question,
            "Dalrotia Launcher",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);

        // Any dialog result other than Yes maps to DoNotRestart, so no message is sent.
        if (userAnswer == MessageBoxResult.Yes)
        {
            return UserAnswer.DoRestart;
        }

        return UserAnswer.DoNotRestart;
    }

    private void SendRestartComputerMessage()
    {
        // The notification carries only the SVC.RESTART_REQUEST identifier, and null is passed as
        // the second dispatch argument.
        var message = Message.CreateNotification("SVC.RESTART_REQUEST");
        messageBroker.DispatchNotificationAsync(message, null);
    }

    private enum UserAnswer
    {
        DoRestart,
        DoNotRestart
    }
}
