/*
 * Shows the program's modal message boxes on the WPF UI thread and returns the clicked button to
 * the calling code on whatever thread it runs. Each public method fixes one dialog's German text,
 * caption, buttons and sometimes icon, then calls one of four private Show overloads. Those
 * overloads run MessageBox.Show through Application.Current.Dispatcher.Invoke and wait on an
 * AutoResetEvent that the dispatched delegate sets. Methods returning MessageBoxResult ask Yes/No
 * questions; the void methods show OK notices and discard the result. CallAllMethods uses
 * reflection to open every public Show-prefixed dialog in turn.
 */
namespace Help
{
    using System;
    using System.Reflection;
    using System.Threading;
    using System.Windows;

    public static class MessageBoxHelper
    {
        /// <summary>
        /// Dispatcher.Invoke runs the delegate on the dispatcher thread and returns only after it
        /// ends. The delegate stores the clicked button in the captured result and then sets the
        /// event, so once WaitOne returns, result holds the user's choice. This needs a running WPF
        /// Application: if Application.Current is null, reading its Dispatcher throws.
        /// </summary>
        private static MessageBoxResult Show(string text, string title, MessageBoxButton buttons)
        {
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            MessageBoxResult result = MessageBoxResult.None;
            Application.Current.Dispatcher.Invoke((ThreadStart)(() =>
            {
                result = MessageBox.Show(text, title, buttons);
                autoEvent.Set();
            }));
            autoEvent.WaitOne();
            return result;
        }

        /// <summary>
        /// Same flow as the three-argument overload, plus a MessageBoxImage that sets the symbol
        /// shown in the box. The callers below use Information, Question, Warning, Exclamation and
        /// Hand.
        /// </summary>
        private static MessageBoxResult Show(string text, string title, MessageBoxButton buttons, MessageBoxImage icon)
        {
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            MessageBoxResult result = MessageBoxResult.None;
            Application.Current.Dispatcher.Invoke((ThreadStart)(() =>
            {
                result = MessageBox.Show(text, title, buttons, icon);
                autoEvent.Set();
            }));
            autoEvent.WaitOne();
            return result;
        }

        /// <summary>
        /// Unlike the first two overloads, this one takes the translator and calls Translate on
        /// text and title inside the dispatched delegate. Translation therefore runs on the UI
        /// thread, and callers pass the German literals untranslated.
        /// </summary>
        private static MessageBoxResult Show(ITranslator translator, string text, string title, MessageBoxButton buttons)
        {
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            MessageBoxResult result = MessageBoxResult.None;
            Application.Current.Dispatcher.Invoke((ThreadStart)(() =>
            {
                result = MessageBox.Show(translator.Translate(text), translator.Translate(title), buttons);
                autoEvent.Set();
            }));
            autoEvent.WaitOne();
            return result;
        }

        /// <summary>
        /// Translator-taking variant with an icon. The later methods that pass raw literals rather
        /// than pre-translated strings go through here.
        /// </summary>
        private static MessageBoxResult Show(ITranslator translator, string text, string title, MessageBoxButton buttons, MessageBoxImage icon)
        {
            AutoResetEvent autoEvent = new AutoResetEvent(false);
            MessageBoxResult result = MessageBoxResult.None;
            Application.Current.Dispatcher.Invoke((ThreadStart)(() =>
            {
                result = MessageBox.Show(translator.Translate(text), translator.Translate(title), buttons, icon);
                autoEvent.Set();
            }));
            autoEvent.WaitOne();
            return result;
        }

        /// <summary>
        /// Show blocks the calling thread until the box is closed, even though this method ignores
        /// the result. The three sentences are joined into one literal before Translate, so the
        /// translator receives the whole paragraph as one input. Any edit to the German text
        /// changes that input.
        /// </summary>
        public static void ShowOpenSafeToPasteUserName(ITranslator translator)
        {
            Show(
                translator.Translate("Über die soeben gedrückte Tastenkombination können Sie einen Nutzernamen schnell in ein ausgewähltes Textfeld einfügen. " +
                "Dazu müssen Sie zuerst einen Passwort-Safe öffnen und danach einen der Einträge in diesem Safe auswählen. " +
                "Wenn ein Eintrag ausgewählt wurde, dann wird der Nutzername mit der eben gedrückten Tastenkombination in jedem ausgewählten Textfeld eingefügt.")
                , translator.Translate("Hinweis"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Same text as the user-name notice except that it refers to the password. The two
        /// literals are separate translator inputs, so a wording change has to be made in both.
        /// </summary>
        public static void ShowOpenSafeToPastePassword(ITranslator translator)
        {
            Show(
                translator.Translate("Über die soeben gedrückte Tastenkombination können Sie ein Passwort schnell in ein ausgewähltes Textfeld einfügen. " +
                "Dazu müssen Sie zuerst einen Passwort-Safe öffnen und danach einen der Einträge in diesem Safe auswählen. " +
                "Wenn ein Eintrag ausgewählt wurde, dann wird das Passwort mit der eben gedrückten Tastenkombination in jedem ausgewählten Textfeld eingefügt.")
                , translator.Translate("Hinweis"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Yes/No question. The caller decides from the returned MessageBoxResult whether the
        /// backup is deleted.
        /// </summary>
        public static MessageBoxResult ShowReallyDeleteBackup(ITranslator translator)
        {
            return Show(translator.Translate("Möchten Sie das Passwort-Safe-Backup unwiederbringlich löschen?"),
                translator.Translate("Backup löschen?"),
                MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        /// <summary>
        /// Shows the Exclamation symbol rather than Question, since the text says restoring
        /// replaces the existing safe.
        /// </summary>
        public static MessageBoxResult ShowReplaceExistingSafe(ITranslator translator)
        {
            return Show(translator.Translate("Das Wiederherstellen des Passwort-Safe-Backups führt dazu, dass der bestehende Passwort-Safe ersetzt wird. Möchten Sie das Backup wirklich wiederherstellen?"),
                translator.Translate("Backup widerherstellen?"),
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// A Yes answer, per the text, means all currently open safes will be closed for the
        /// restore.
        /// </summary>
        public static MessageBoxResult ShowRestoreSafe(ITranslator translator)
        {
            return Show(translator.Translate("Soll das Passwort-Safe-Backup wiederhergestellt werden? Alle derzeit offenen Passwort-Safes werden hierzu geschlossen."),
                translator.Translate("Passwort-Safe-Backup wiederherstellen?"),
                MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        public static void ShowKeePassFileEmpty(ITranslator translator)
        {
            Show(translator.Translate("Der zu importierende KeePass-Passwort-Safe beinhaltet keine Einträge."), translator.Translate("Keine Daten zum Importieren"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowNotAllEntriesImported(ITranslator translator)
        {
            Show(translator.Translate("Nicht alle Einträge konnten aus dem KeePass-Passwort-Safe übernommen werden, da beim Einlesen ein Fehler aufgetreten ist."), translator.Translate("Nicht alle Einträge übernommen"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void ShowImportingSafeFinished(ITranslator translator)
        {
            Show(translator.Translate("Das Importieren des Passwort-Safes ist abgeschlossen."), translator.Translate("Importieren abgeschlossen"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowCannotImportFromStandardSafeFileLocation(ITranslator translator)
        {
            Show(translator.Translate("Die ausgewählte Passwort-Safe-Datei befindet sich bereits am Standard-Speicherort für Passwort-Safe-Dateien. Sie kann daher nicht importiert werden."), translator.Translate("Datei kann nicht importiert werden"), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Uses the overload without an icon, so the box shows no symbol. The same holds for
        /// ShowReallyDeletePasswordEntry and ShowExportCopyOfSafe.
        /// </summary>
        public static void ShowSingleUserModeNotAvailable(ITranslator translator)
        {
            Show(translator.Translate("Der Einzelnutzer-Modus kann nicht aktiviert werden. Es muss mindestens einen Passwort-Safe geben, der als Standard-Passwort-Safe für den Einzelnutzermodus ausgewählt werden kann."), translator.Translate("Modus nicht verfügbar"), MessageBoxButton.OK);
        }

        /// <summary>
        /// Yes/No without an icon. The result is returned unchanged, so the caller must test for
        /// Yes itself.
        /// </summary>
        public static MessageBoxResult ShowReallyDeletePasswordEntry(ITranslator translator)
        {
            return Show(translator.Translate("Wollen Sie die Zugangsdaten wirklich löschen?"), translator.Translate("Achtung! Zugangsdaten löschen?"), MessageBoxButton.YesNo);
        }

        public static void ShowApplicationIsRunning(ITranslator translator)
        {
            Show(translator.Translate("Das Programm is bereits gestartet. Bitte kontrollieren Sie Ihre Task-Leiste oder das Tray-Menü neben der Systemuhr auf das laufende Programm."), translator.Translate("Progamm bereits gestartet."), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult ShowDeleteAccountFromCloudToo(ITranslator translator)
        {
            return Show(translator.Translate("Möchten Sie den Passwortspeicher auch aus der Cloud entfernen?"), translator.Translate("Passwortspeicher aus Cloud löschen?"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Per the text, Yes exports a copy and No moves the existing safe and removes it from the
        /// overview. The caller's branches must follow that mapping.
        /// </summary>
        public static MessageBoxResult ShowExportCopyOfSafe(ITranslator translator)
        {
            return Show(translator.Translate("Wollen Sie eine Kopie des Passwortspeichers exportieren? Dann klicken Sie auf Ja. Wenn Sie den bisherigen Passwortspeicher verschieben und aus der Übersicht entfernen wollen, dann klicken Sie auf Nein."), translator.Translate("Exportieren"), MessageBoxButton.YesNo);
        }

        public static MessageBoxResult ShowReallyDeleteSafe(ITranslator translator)
        {
            return Show(translator.Translate("Den Passwortspeicher wirklich löschen?"), translator.Translate("Passwortspeicher löschen?"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Same text and caption as ConnectionWithCloudEstablished. Each literal is translated
        /// separately, so both give the same box.
        /// </summary>
        public static void ShowCreatingConnectionSuccessful(ITranslator translator)
        {
            Show(translator.Translate("Die Verbindung mit dem Cloud-Nutzerkonto wurde erfolgreich hergestellt."), translator.Translate("Verbindung hergestellt."), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Shows the same box as ShowCreatingConnectionSuccessful. Its name does not start with
        /// Show, so CallAllMethods skips it.
        /// </summary>
        public static void ConnectionWithCloudEstablished(ITranslator translator)
        {
            Show(translator.Translate("Die Verbindung mit dem Cloud-Nutzerkonto wurde erfolgreich hergestellt."), translator.Translate("Verbindung hergestellt."), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowErrorConnectingToCloud(ITranslator translator)
        {
            Show(translator.Translate("Die Verbindung mit dem Cloud-Nutzerkonto konnte nicht hergestellt werden. Kontrollieren Sie, ob Email und Passwort korrekt sind."), translator.Translate("Verbindung nicht hergestellt."), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowAccountCreated(ITranslator translator)
        {
            Show(translator.Translate("Das Nutzerkonto wurde erfolgreich erstellt. Kontrollieren Sie Ihr Email-Postfach um das Nutzerkonto freizuschalten."), translator.Translate("Nutzerkonto erstellt."), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowErrorCreatingAccount(ITranslator translator)
        {
            Show(translator.Translate("Beim Erstellen des Nutzerkontos ist ein Fehler aufgetreten."), translator.Translate("Nutzerkonto nicht erstellt."), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowAccountAlreadyExists(ITranslator translator)
        {
            Show(translator.Translate("Das Nutzerkonto konnte nicht neu erstellt werden. Es existiert bereits ein Cloud-Nutzerkonto mit der angegebenen Email-Adresse."), translator.Translate("Nutzerkonto nicht erstellt."), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public static void ShowCloudNotAvailable(ITranslator translator)
        {
            Show(translator.Translate("Die Cloud ist derzeit nicht erreichbar. Bitte überprüfen Sie Ihre Internetverbindung."), translator.Translate("Verbindungsfehler."), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public static void ShowExportingSuccessful(ITranslator translator)
        {
            Show(translator.Translate("Das Exportieren des Passwortspeichers war erfolgreicht."), translator.Translate("Exportieren erfolgreich"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowErrorExporting(ITranslator translator)
        {
            Show(translator.Translate("Es ist ein Fehler beim Exportieren des Passwortspeichers aufgetreten."), translator.Translate("Fehler beim Exportieren"), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// helpText is passed to Translate as given, so callers supply the untranslated text. The
        /// caption comes from a fixed literal.
        /// </summary>
        public static void ShowHelpText(ITranslator translator, String helpText)
        {
            Show(translator.Translate(helpText), translator.Translate("Hilfe"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowImprotingSuccessful(ITranslator translator)
        {
            Show(translator.Translate("Das Importieren des Passwortspeichers war erfolgreich. Der Passwortspeicher liegt nun in Standard-Ordner für die Passwortspeicher-Dateien."), translator.Translate("Importieren erfolgreich"), MessageBoxButton.OK);
        }

        public static void ShowImprotingSuccessful2(ITranslator translator)
        {
            Show(translator.Translate("Das Importieren des Passwortspeichers war erfolgreich."), translator.Translate("Importieren erfolgreich"), MessageBoxButton.OK);
        }

        /// <summary>
        /// Per the text, Yes moves the imported safe to the standard folder and No leaves it where
        /// it is.
        /// </summary>
        public static MessageBoxResult ShowMoveImportedSafe(ITranslator translator)
        {
            return Show(translator.Translate("Möchten Sie den importierten Passwortspeicher an den Standard-Speicherort verschieben? Wenn Sie den Passwortspeicher an seinem aktuellen Speicherort belassen wollen, dann klicken Sie auf Nein."), translator.Translate("Passwortspeicher verschieben"), MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        /// <summary>
        /// From here on, several methods hand the translator and raw literals to the
        /// translator-taking overloads instead of translating before the call. In both styles each
        /// literal reaches Translate once.
        /// </summary>
        public static MessageBoxResult ShowMoveSafesLocationFiles(ITranslator translator)
        {
            return Show(translator, "Am bisherigen Speicherort befinden sich noch Passwortspeicher-Dateien. Möchten Sie diese Dateien an den neuen Speicherort verschieben?", "Bisherige Dateien verschieben?", MessageBoxButton.YesNo);
        }

        /// <summary>
        /// The two fixed fragments are translated separately, and passwordTitle is inserted
        /// untranslated between them; a null title concatenates as an empty string. Example: the
        /// title "Mail" gives the translated prefix, then Mail, then the translated suffix. The
        /// translator therefore receives fragments, never the full sentence.
        /// </summary>
        public static MessageBoxResult ShowPwEntryDeletedFromCloud(ITranslator translator, String passwordTitle)
        {
            return Show(translator.Translate("Der Passworteintrag '") + passwordTitle + translator.Translate("' wurde aus der Cloud gelöscht. Wollen Sie den Eintrag auf auf Ihrem Rechner löschen?"), translator.Translate("Eintrag löschen?"), MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        /// <summary>
        /// Same fragment pattern as ShowPwEntryDeletedFromCloud: the file name sits between two
        /// translated pieces and is not translated itself.
        /// </summary>
        public static void ShowSafeFileDamaged(ITranslator translator, String safefilename)
        {
            Show(translator.Translate("Die Passwordspeicher-Datei '") + safefilename + translator.Translate("' ist beschädigt und konnte nicht geladen werden."), translator.Translate("Fehler"), MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public static void ShowCloudAccountNotReachable(ITranslator translator)
        {
            Show(translator, "Das Cloud-Nutzerkonto ist nicht erreichbar. Bitte überprüfen Sie Ihre Internetverbindung.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Per the text, Yes means show the password despite the warning, and No keeps it hidden.
        /// </summary>
        public static MessageBoxResult ShowViewPasswordWarning(ITranslator translator)
        {
            return Show(translator, "Achtung! Wenn Sie das Passwort anzeigen lassen, dann kann es durch Schadprogramme wie Trojaner oder Viren ausspioniert werden. Möchten Sie das Passwort dennoch anzeigen?", "Sicherheitswarnung", MessageBoxButton.YesNo);
        }

        public static void ShowNoConnetionToCloud(ITranslator translator)
        {
            Show(translator, "Es konnte keine Verbindung mit mit der Cloud hergestellt werden.", "Verbindung mit Cloud konnte nicht hergestellt werden.", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowNoConnetionToCloud2(ITranslator translator)
        {
            Show(translator, "Es konnte keine Verbindung mit mit der Cloud hergestellt werden. Möglicherweise besteht ein Netzwerkproblem. Bitte überprüfen Sie Ihre Internetverbindung.", "Verbindung mit Cloud konnte nicht hergestellt werden.", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public static void ShowNoConnetionToCloud3(ITranslator translator)
        {
            Show(translator, "Es konnte keine Verbindung mit dem Nutzerkonto hergestellt werden. Kontrollieren Sie, ob Email und Passwort korrekt sind.", "Verbindung konnte nicht hergestellt werden.", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowCreatedUserAccountSuccess(ITranslator translator)
        {
            Show(translator, "Das Nutzerkonto wurde erfolgreich erstellt. Kontrollieren Sie Ihr Email-Postfach um das Nutzerkonto freizuschalten.", "Nutzerkonto erstellt.", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowErrorCreatingAccount2(ITranslator translator)
        {
            Show(translator, "Beim Erstellen des Nutzerkontos ist ein Fehler aufgetreten.", "Nutzerkonto nicht erstellt.", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowAccountNotCreated(ITranslator translator)
        {
            Show(translator, "Das Nutzerkonto konnte nicht erstellt werden.", "Nutzerkonto nicht erstellt.", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Fragment pattern with the account title in the middle. Per the text, Yes removes the
        /// account only from the list.
        /// </summary>
        public static MessageBoxResult ShowReallyDeleteAccountFromList(ITranslator translator, String title)
        {
            return Show(translator.Translate("Wollen Sie das Cloud-Nuzerkonto '") + title + translator.Translate("' wirklich aus der Liste entfernen?"), translator.Translate("Cloud-Nuzterkonto entfernen?"), MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        /// <summary>
        /// Same fragment pattern. Per the text, Yes also removes the account and all its data from
        /// the cloud, so callers must not mix this result up with ShowReallyDeleteAccountFromList.
        /// </summary>
        public static MessageBoxResult ShowRemoveAccountFromList(ITranslator translator, String title)
        {
            return Show(translator.Translate("Wollen Sie das Cloud-Nuzerkonto '") + title + translator.Translate("' und alle enthaltenen Daten auch aus der Cloud entfernen?"), translator.Translate("Cloud-Nuzterkonto aus Cloud entfernen?"), MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        public static void ShowAccontNotRemovedFromCloud(ITranslator translator)
        {
            Show(translator, "Das Cloud-Nutzerkonto konnte nicht aus der Cloud entfernt werden. Bitte überprüfen Sie Ihre Internetverbindung.", "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        public static void ShowAccountNotReachable(ITranslator translator)
        {
            Show(translator, "Das Nutzerkonto ist derzeit nicht erreichbar. Bitte überprüfen Sie Ihre Internetverbindung. Ggf. wurde das Cloud-Nutzerkonto bereits gelöscht.", "Nutzerkonto nicht erreichbar", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowPasswordWrong(ITranslator translator)
        {
            Show(translator, "Das eingegebene Kennwort ist leider nicht korrekt.", "Kennwort nicht korrekt", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Per the text, Yes asks to switch the program to multi-user mode after a master password
        /// that does not fit the default single-user safe.
        /// </summary>
        public static MessageBoxResult ShowWrongMasterPasswordHelp(ITranslator translator)
        {
            return Show(translator, "Das Programm lässt sich mit dem Kennwort nicht öffen? Ursache: Das eingegebene Passwort passt nicht zum Standard-Passwortspeicher für den Einzelnutzer-Modus. Wollen Sie das Programm auf den Mehrbenutzer-Modus umstellen?", "Programmansicht umschalten?", MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        /// <summary>
        /// Opens the dialogs one after another, and each call blocks until its box is closed, so a
        /// run needs a user to dismiss every box.
        /// </summary>
        public static void CallAllMethods(ITranslator translator)
        {
            Type mbHelperType = typeof(MessageBoxHelper);
            // Fetched so the loop can exclude this method explicitly; its name would already fail
            // the SHOW prefix check.
            MethodInfo callAllmethodInfo = mbHelperType.GetMethod("CallAllMethods");

            // GetMethods without binding flags returns only public members, so the private Show
            // overloads never appear here. It does not guarantee any particular order.
            foreach (MethodInfo currentMethodInfo in mbHelperType.GetMethods())
            {
                // The prefix test uses the upper-cased name, so it ignores case. It excludes
                // ConnectionWithCloudEstablished and the members inherited from Object.
                if (currentMethodInfo != callAllmethodInfo && currentMethodInfo.Name.ToUpper().StartsWith("SHOW") && currentMethodInfo.IsPublic)
                {
                    // One-parameter methods receive just the translator. The methods are static,
                    // so Invoke gets null as its target.
                    if (currentMethodInfo.GetParameters().Length == 1)
                    {
                        currentMethodInfo.Invoke(null, new Object[] { translator });
                    }
                    else if (currentMethodInfo.GetParameters().Length == 2)
                    {
                        // Two-parameter methods receive the translator and the literal "foo" as
                        // their name or text argument. Example: ShowSafeFileDamaged then reports a
                        // file named foo.
                        currentMethodInfo.Invoke(null, new Object[] { translator, "foo" });
                    }
                    else
                    {
                        // Any Show-prefixed public method with another parameter count stops the
                        // run with this exception. Adding such a method makes CallAllMethods fail
                        // when it reaches it, after whichever dialogs came earlier.
                        throw new Exception("Unknown Parameters count: " + currentMethodInfo.GetParameters().Length);
                    }
                }
            }
        }

        /// <summary>
        /// Fragment pattern again, with the downloaded safe's name inserted untranslated between
        /// the two translated parts.
        /// </summary>
        public static void ShowDefaultSafeDownloaded(ITranslator translator, String name)
        {
            Show(translator.Translate("Der Passwort-Safe '") + name + translator.Translate("' wurde soeben heruntergeladen und als Standard-Passwort-Safe für den Einzelnutzer-Modus eingestellt."), translator.Translate("Standard-Passwort-Safe eingestellt"), MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// The \r\n\r\n pairs are part of the translated literal and show as blank lines between
        /// the three paragraphs.
        /// </summary>
        public static void ShowDontForgetPasswordWarning(ITranslator translator)
        {
            Show(translator.Translate("SEHR WICHTIG: Bitte stellen Sie sicher, dass Sie das soeben eingegebene Passwort nicht vergessen.\r\n\r\nDas Passwort wird aus Sicherheitsgründen vom Programm nicht gespeichert.\r\n\r\nEs wird UNBEDINGT benötigt, damit Sie das Programm benutzen können."), translator.Translate("Achtung!"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// The embedded \r\n splits the message into two lines. This variant adds the note that the
        /// master password now matches the new cloud password.
        /// </summary>
        public static void ShowChangingCloudPasswordSuccessfulNewDefaultSafe(ITranslator translator)
        {
            Show(translator, "Das Cloud-Passwort wurde erfolgreich geändert.\r\nBitte beachten Sie, dass Ihr Master-Passwort nun ebenfalls dem neuen Cloud-Passwort entspricht.", "Passwort geändert", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowChangingCloudPasswordSuccessful(ITranslator translator)
        {
            Show(translator, "Das Cloud-Passwort wurde erfolgreich geändert.", "Passwort geändert", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void ShowChangingCloudPasswordNotSuccessful(ITranslator translator)
        {
            Show(translator, "Das Cloud-Passwort wurde nicht geändert.", "Passwort nicht geändert", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// The single-user version adds a line saying the safe can be reopened with the master
        /// password. The multi-user version below leaves that line out and is otherwise identical.
        /// </summary>
        public static MessageBoxResult ShowReallyCloseSafeSingleUser(ITranslator translator)
        {
            return Show(translator, "Sie sind dabei den Safe zu schließen. Alle Änderungen sind gespeichert.\r\nSie können den Safe mit dem Master-Passwort jederzeit wieder öffnen.\r\nWollen Sie den Safe wirklich schließen?", "Safe schließen?", MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        /// <summary>
        /// Yes/No with a Question icon. Callers pick between this and the single-user variant
        /// according to the current mode.
        /// </summary>
        public static MessageBoxResult ShowReallyCloseSafeMultiUser(ITranslator translator)
        {
            return Show(translator, "Sie sind dabei den Safe zu schließen. Alle Änderungen sind gespeichert.\r\nWollen Sie den Safe wirklich schließen?", "Safe schließen?", MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        public static MessageBoxResult ShowClosingProgram(ITranslator translator)
        {
            return Show(translator, "SecuStar soll geschlossen werden.\r\nMöchten Sie das Programm wirklich beenden?", "SecuStar schließen?", MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
    }
}
