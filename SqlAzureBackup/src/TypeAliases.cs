// Types of other namespaces that the desktop plug-in names without their namespace.
global using IMessageService = Devart.AppCore.Contracts.IMessageService;
