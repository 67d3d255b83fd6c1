// The device layer's log helper is AppAndDevice's LoggerExt; the files name it unqualified.
global using LoggerExt = AppAndDevice.LoggerExt;
