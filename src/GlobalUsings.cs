// Lets files importing QuaneRen.MP2003.Globals write UserPermission.Permission.X, where
// UserPermission is a namespace of its own.
global using UserPermission = QuaneRen.MP2003.Globals.UserPermission;
