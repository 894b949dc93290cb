using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    /// <summary>
    /// Common part of the templates: each call of ToToast gives a new model with its own id.
    /// </summary>
    public abstract class ToastTemplate
    {
        private readonly string _FriendlyName;
        private readonly string _ContractName;
        private readonly string _Title;
        private readonly string _Description;
        private readonly bool _IsOverlayDialog;

        protected List<ToastButton> Buttons { get; } = new List<ToastButton>();

        protected List<ToastKey> Keys { get; } = new List<ToastKey>();

        public Dictionary<string, string> WordingTokenDictionary { get; } = new Dictionary<string, string>();

        public Dictionary<string, string> NotificationData { get; } = new Dictionary<string, string>();

        public TimeSpan? Expiry { get; set; }

        protected ToastTemplate(string friendlyName, string contractName, string title, string description, bool isOverlayDialog)
        {
            _FriendlyName = friendlyName;
            _ContractName = contractName;
            _Title = title;
            _Description = description;
            _IsOverlayDialog = isOverlayDialog;
        }

        public ToastNotificationModel ToToast()
        {
            var model = new ToastNotificationModel
            {
                Template = GetType().Name,
                FriendlyName = _FriendlyName,
                ContractName = _ContractName,
                IsOverlayDialog = _IsOverlayDialog,
                Title = _Title,
                Description = _Description,
                Buttons = Buttons.ToList(),
                Keys = Keys.ToList(),
                WordingTokens = new Dictionary<string, string>(WordingTokenDictionary),
                NotificationData = new Dictionary<string, string>(NotificationData),
                Expiry = Expiry,
            };
            Complete(model);
            return model;
        }

        /// <summary>
        /// Adds what only this template has.
        /// </summary>
        protected virtual void Complete(ToastNotificationModel model)
        {
        }

        protected void AddButtonCore(string text, string arguments, ToastButtonType buttonType)
        {
            Buttons.Add(new ToastButton { Text = text, Arguments = arguments, ButtonType = buttonType });
        }
    }

    /// <summary>
    /// A toast in the action center with buttons, inputs and context menu items.
    /// </summary>
    public class GenericActionCenterTemplate : ToastTemplate
    {
        private readonly List<ToastInput> _Inputs = new List<ToastInput>();
        private readonly List<ToastButton> _ContextMenuItems = new List<ToastButton>();

        public GenericActionCenterTemplate(string friendlyName, string contractName, string title, string description)
            : base(friendlyName, contractName, title, description, false)
        {
        }

        public void AddButton(string text, string arguments, ToastButtonType buttonType = ToastButtonType.Normal)
        {
            AddButtonCore(text, arguments, buttonType);
        }

        public void AddContextMenuItem(string text, string arguments)
        {
            _ContextMenuItems.Add(new ToastButton { Text = text, Arguments = arguments, ButtonType = ToastButtonType.Normal });
        }

        public void AddTextBox(string title, string id, string placeholder)
        {
            _Inputs.Add(new ToastInput { Id = id, Title = title, Placeholder = placeholder });
        }

        public void AddDropdown(string title, string id, string defaultSelection, params (string id, string text)[] items)
        {
            _Inputs.Add(new ToastInput { Id = id, Title = title, DefaultSelection = defaultSelection, Items = items.Select(item => new KeyValuePair<string, string>(item.id, item.text)).ToList() });
        }

        protected override void Complete(ToastNotificationModel model)
        {
            model.Inputs = _Inputs.ToList();
            model.ContextMenuItems = _ContextMenuItems.ToList();
        }
    }

    /// <summary>
    /// An overlay dialog with buttons and keys.
    /// </summary>
    public class GenericDialogTemplate : ToastTemplate
    {
        public GenericDialogTemplate(string friendlyName, string contractName, string title, string description)
            : base(friendlyName, contractName, title, description, true)
        {
        }

        public void AddButton(string text, string arguments, ToastButtonType buttonType = ToastButtonType.Normal)
        {
            AddButtonCore(text, arguments, buttonType);
        }

        public void AddKey(string text, string arguments, PressKey key = PressKey.Main)
        {
            Keys.Add(new ToastKey { Text = text, Arguments = arguments, Key = key });
        }
    }

    public class OneButtonToastTemplate : ToastTemplate
    {
        public OneButtonToastTemplate(string contractFriendlyName, string headerText, string titleText, string visualElementText, string actionButtonArguments, string buttonText)
            : base(contractFriendlyName, headerText, titleText, visualElementText, false)
        {
            AddButtonCore(buttonText, actionButtonArguments, ToastButtonType.Normal);
        }
    }

    public class TwoButtonToastTemplate : ToastTemplate
    {
        public TwoButtonToastTemplate(string friendlyName, string contractName, string title, string description, string firstButtonArguments, string firstButtonText, string secondButtonArguments, string secondButtonText)
            : base(friendlyName, contractName, title, description, false)
        {
            AddButtonCore(firstButtonText, firstButtonArguments, ToastButtonType.Normal);
            AddButtonCore(secondButtonText, secondButtonArguments, ToastButtonType.Normal);
        }
    }

    /// <summary>
    /// A toast whose popup is suppressed: it goes to the action center only.
    /// </summary>
    public class SuppressionToastTemplate : ToastTemplate
    {
        public SuppressionToastTemplate(string friendlyName, string contractName, string title, string description)
            : base(friendlyName, contractName, title, description, false)
        {
        }
    }

    /// <summary>
    /// Tells the user that a change of the contract's settings needs a restart.
    /// </summary>
    public class RebootRequiredTemplate : ToastTemplate
    {
        public RebootRequiredTemplate(string contractName)
            : base("RebootRequired", contractName, "Toast_RebootRequired_Title", "Toast_RebootRequired_Description", false)
        {
        }
    }

    /// <summary>
    /// A toast with a progress bar; sent again with the Update state and the same friendly name
    /// to move the bar.
    /// </summary>
    public class ProgressBarToastTemplate : ToastTemplate
    {
        private readonly ToastProgressBar _ProgressBar;

        public ProgressBarToastTemplate(string friendlyName, string contractName, string title, string progressTitle, ToastProgressBarState state, string buttonArguments, string buttonText, string description, string status, double value, string valueString)
            : base(friendlyName, contractName, title, description, false)
        {
            _ProgressBar = new ToastProgressBar { State = state, Title = progressTitle, Status = status, Value = value, ValueString = valueString };
            AddButtonCore(buttonText, buttonArguments, ToastButtonType.Normal);
        }

        protected override void Complete(ToastNotificationModel model)
        {
            model.ProgressBar = _ProgressBar;
        }
    }
}
