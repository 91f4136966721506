// Stands in for Prime31's Play Games plug-in: where its pop-up notices appear.
public enum GPGToastPlacement { top, bottom }
