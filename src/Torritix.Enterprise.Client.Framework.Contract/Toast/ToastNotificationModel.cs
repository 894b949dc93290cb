using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.Toast
{
    /// <summary>
    /// A toast (action center) or overlay dialog as a template builds it. Texts are resource ids
    /// the client localizes; WordingTokens fill the "{%name%}" tokens in them.
    /// </summary>
    public sealed class ToastNotificationModel
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Template { get; set; }

        public string FriendlyName { get; set; }

        public string ContractName { get; set; }

        public bool IsOverlayDialog { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public List<ToastButton> Buttons { get; set; } = new List<ToastButton>();

        public List<ToastKey> Keys { get; set; } = new List<ToastKey>();

        public List<ToastInput> Inputs { get; set; } = new List<ToastInput>();

        public List<ToastButton> ContextMenuItems { get; set; } = new List<ToastButton>();

        public ToastProgressBar ProgressBar { get; set; }

        public Dictionary<string, string> WordingTokens { get; set; } = new Dictionary<string, string>();

        public Dictionary<string, string> NotificationData { get; set; } = new Dictionary<string, string>();

        public TimeSpan? Expiry { get; set; }
    }

    public sealed class ToastButton
    {
        public string Text { get; set; }

        public string Arguments { get; set; }

        public ToastButtonType ButtonType { get; set; }
    }

    public sealed class ToastKey
    {
        public string Text { get; set; }

        public string Arguments { get; set; }

        public PressKey Key { get; set; }
    }

    /// <summary>
    /// A text box (no Items) or a drop-down list (Items: id and text of each choice).
    /// </summary>
    public sealed class ToastInput
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Placeholder { get; set; }

        public string DefaultSelection { get; set; }

        public List<KeyValuePair<string, string>> Items { get; set; }
    }

    public sealed class ToastProgressBar
    {
        public ToastProgressBarState State { get; set; }

        public string Title { get; set; }

        public string Status { get; set; }

        public double Value { get; set; }

        public string ValueString { get; set; }
    }
}
