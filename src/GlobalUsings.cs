// The plug-in's own utilities (ApplicationConstants, CreateGuid, EnumUtility) are used throughout.
global using Torritix.DordeTor.Client.Plugin.UICore.Utilities;
