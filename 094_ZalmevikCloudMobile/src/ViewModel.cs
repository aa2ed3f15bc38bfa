using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Base of the models the views bind: property change notification, and the messages and
    /// confirmations a model asks its view to show (the view subscribes to MessagePrompt and
    /// ConfirmPrompt and shows them in its own message boxes).
    /// </summary>
    abstract class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<MessagePromptEventArgs> MessagePrompt;

        public event EventHandler<ConfirmPromptEventArgs> ConfirmPrompt;

        /// <summary>
        /// Stores a changed value and raises PropertyChanged for each of the given names (the
        /// property itself and those computed from it); an equal value changes nothing.
        /// </summary>
        protected bool ChangeProperty<T>(ref T field, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            foreach (var name in propertyNames)
            {
                OnPropertyChanged(name);
            }
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnErrorMessage(string message)
        {
            MessagePrompt?.Invoke(this, new MessagePromptEventArgs(MessagePromptEventArgs.MessageType.Error, message));
        }
    }

    /// <summary>
    /// A message a model asks its view to show.
    /// </summary>
    class MessagePromptEventArgs : EventArgs
    {
        public enum MessageType
        {
            Information,
            Warning,
            Error,
        }

        public MessagePromptEventArgs(MessageType type, string message)
        {
            Type = type;
            Message = message;
        }

        public MessageType Type { get; private set; }

        public string Message { get; private set; }
    }

    /// <summary>
    /// A yes/no question a model asks its view; the view sets Cancel unless the user says yes.
    /// </summary>
    class ConfirmPromptEventArgs : CancelEventArgs
    {
        public enum ConfirmType
        {
            Warning,
            Question,
        }

        public ConfirmPromptEventArgs(ConfirmType type, string message)
        {
            Type = type;
            Message = message;
        }

        public ConfirmType Type { get; private set; }

        public string Message { get; private set; }
    }

    /// <summary>
    /// Marks a model property as the text of a list view column (0 is the item text).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    class ListViewColumnAttribute : Attribute
    {
        public ListViewColumnAttribute(int index)
        {
            Index = index;
        }

        public int Index { get; private set; }
    }
}
