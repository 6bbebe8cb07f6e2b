/*
 * Gathers static helpers shared by the update wizard. Iif_langue looks up each French interface
 * text by exact match and returns its Dutch, English or German counterpart according to
 * Globals.Langue, or the French text when nothing matches. The dialog helpers attach their boxes
 * to the static wizardForm. Stop and ConsoleWriteLine switch to timestamped console output and a
 * log buffer when Globals.isConsoleMode and Globals.consoleSb are set. The remaining members read
 * file version data, query desktop composition through dwmapi, recolour labels and panels for the
 * active renderer, draw system icons into bitmaps, pick a screen working area and delete files
 * left by earlier program copies.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Data.SqlClient;


using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Rendering;

namespace RalmeTia {
    /// <summary>
    /// Static class: every member is reached as _Divers.X, and the only state is wizardForm plus
    /// the Globals values it reads, so nothing here is created per wizard page.
    /// </summary>
    static class _Divers {

        /// <summary>
        /// Owner window for the message boxes shown by AnswerYesNo, Answer3Buttons and Stop, which
        /// makes them modal to that form. It has no initialiser and stays null until assigned
        /// elsewhere, so assign it once the wizard form exists and before any of those helpers
        /// runs.
        /// </summary>
        static internal WizardForm wizardForm;

        //#region DWM
        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();
        //#endregion

        //#region DrawIconEX
        [DllImport("user32")]
        internal static extern bool DrawIconEx(IntPtr hDC, int X, int Y, IntPtr hIcon, int width, int height, int frameIndex, IntPtr flickerFreeBrush, int flags);
        //#endregion

        //#region "Langue"
        static internal string Iif_langue(string s) {
            // Compares s with literal French keys using ==, an exact, case-sensitive ordinal
            // comparison. A key that differs only by the space before punctuation, an accent or
            // the apostrophe style does not match. French returns s at once. For Dutch, English
            // and German, the first equal key returns its translation. Unknown texts, any other
            // language value and a null s all reach the final return unchanged.
            if (Globals.Langue == MercatorApi.ApiLangues.Francais) {
                // French is the source language of every key, so no lookup is needed.
                return s;
            } else
                if (Globals.Langue == MercatorApi.ApiLangues.Nederlandais) {
                    // Example: with Globals.Langue set to Dutch, "Suivant >" returns "Volgende >"
                    // here. "Suivant>" without the space matches no key and comes back as the
                    // French text from the final return.
                    if (s == "Suivant >") {
                        return "Volgende >";
                    }
                    if (s == "< Précédent") {
                        return "< Vorige";
                    }
                    if (s == "Terminé") {
                        return "Voltooid";
                    }
                    if (s == "Passer cette étape") {
                        return "Deze stap overslaan";
                    }
                    if (s == "Fermer l'assistant ?") {
                        return "De wizard sluiten?";
                    }
                    // Key and value keep the {0} placeholder, so a caller can translate the
                    // template first and then pass it to string.Format. Translating an already
                    // formatted text would never match, because the inserted value is not part of
                    // any key.
                    if (s == "Fichier non trouvé : {0} !") {
                        return "Bestand niet gevonden: {0} !";
                    }
                    if (s == "Bienvenue dans l'assistant de mise à jour de Mercator") {
                        return "Welkom bij de updatewizard van Mercator";
                    }
                    if (s == "Cet assistant ne peut pas mettre à jour cette version de Mercator !") {
                        return "Deze wizard kan niet deze versie van Mercator updaten!";
                    }
                    if (s == "Cet assistant va vous guider tout au long du processus de mise à jour de votre configuration Mercator.") {
                        return "Deze wizard zal u begeleiden tijdens het updateproces van uw Mercator configuratie.";
                    }
                    if (s == "Version fonctionnant toujours en mode 32 bits") {
                        return "Versie werkt altijd in 32-bits modus";
                    }


                    if (s == "Pour continuer, cliquez sur Suivant.") {
                        return "Klik op Volgende om verder te gaan.";
                    }
                    // Template entry: the translation must keep exactly one {0}. A {1} would make
                    // a later string.Format with one argument throw, and dropping the placeholder
                    // would silently lose the value.
                    if (s == "La version {0} de cet assistant est disponible. Voulez-vous la télécharger ?") {
                        return "Versie {0} van deze wizard is beschikbaar. Wilt u ze downloaden?";
                    }
                    if (s == "Il faut redémarrer l'assistant !") {
                        return "De wizard moet opnieuw worden opgestart!";
                    }
                    if (s == "Configuration mono-dossier :") {
                        return "Monodossierconfiguratie:";
                    }
                    if (s == "Sélection du dossier") {
                        return "Selectie van het dossier";
                    }
                    if (s == "Cette étape vous permet de sélectionner le dossier contenant la licence qui va être utilisée pour la mise à jour.") {
                        return "In deze stap kunt u het dossier selecteren met de licentie die zal worden gebruikt voor de update.";
                    }
                    if (s == "Vérification de la licence") {
                        return "Controle van de licentie";
                    }
                    if (s == "L'assistant de mise à jour va vérifier la validité de la licence Mercator sélectionnée. Ceci requiert une connexion à Internet.") {
                        return "De updatewizard zal de geldigheid van de geselecteerde Mercator-licentie controleren. Voor deze stap is een internetverbinding vereist.";
                    }
                    if (s == "Licence non enregistrée !") {
                        return "Niet-geregistreerde licentie!";
                    }
                    if (s == "Installation locale") {
                        return "Lokale installatie";
                    }
                    if (s == "Lors de cette étape, l'assistant va permettre de choisir un répertoire afin d'éventuellement installer les composants de Mercator sur un disque local.") {
                        return "In deze stap laat de wizard u een directory selecteren om de componenten van Mercator eventueel te installeren op een lokale schijf.";
                    }
                    if (s == "Répertoire local :") {
                        return "Lokale directory:";
                    }
                    if (s == "Sélection du répertoire local de Mercator :") {
                        return "Selectie van lokale Mercator-directory:";
                    }
                    if (s == "Installer dans répertoire local") {
                        return "Installeren in lokale directory";
                    }
                    if (s == "Ce répertoire ne peut pas être indentique au répertoire principal de Mercator !") {
                        return "Deze directory mag niet identiek zijn aan de hoofddirectory van Mercator!";
                    }
                    if (s == "Ce répertoire doit être sur un disque local !") {
                        return "Deze directory moet op een lokale schijf staan!";
                    }
                    if (s == "Ce répertoire doit être vide !") {
                        return "Deze directory moet leeg zijn!";
                    }
                    if (s == "Réellement créer le nouveau répertoire ?") {
                        return "Bent u zeker dat u de nieuwe directory wilt creëren?";
                    }
                    // Key and value both end with a space after the colon, so text the caller
                    // appends stays separated. That space is part of the key and must be passed
                    // for a match.
                    if (s == "Impossible de créer le nouveau répertoire : ") {
                        return "De nieuwe directory kan niet worden gecreëerd: ";
                    }
                    if (s == "Ce type d'installation est obsolète. Plus d'infos sur notre site web.") {
                        return "Dit type van installatie is verouderd. Meer informatie op onze website.";
                    }
                    // Fragment of the preceding sentence. Its translation occurs word for word
                    // inside the translated sentence above, so edit the two entries together to
                    // keep them consistent.
                    if (s == "sur notre site web") {
                        return "op onze website";
                    }
                    if (s == "Téléchargement des composants à mettre à jour") {
                        return "Componenten voor update downloaden";
                    }
                    if (s == "Lors de cette étape, l'assistant va télécharger les différents composants de Mercator qui doivent être mis à jour.") {
                        return "In deze stap downloadt de wizard de Mercator-componenten die geüpdatet moeten worden.";
                    }
                    if (s == "Décompression des composants à mettre à jour") {
                        return "Componenten voor update uitpakken";
                    }
                    if (s == "Lors de cette étape, l'assistant va décomprimer les différents composants de Mercator qui doivent être mis à jour.") {
                        return "In deze stap pakt de wizard de Mercator-componenten die geüpdatet moeten worden uit.";
                    }
                    if (s == "Configuration du niveau de confiance") {
                        return "Configuratie van vertrouwensniveau";
                    }
                    if (s == "Cliquez sur Suivant pour enregistrer le chemin vers Mercator comme étant de confiance.") {
                        return "Klik op Volgende om het Mercator-pad als te vertrouwen te registreren.";
                    }
                    if (s == "Copie en cours vers le répertoire local...") {
                        return "Kopiëren van bestanden naar lokale directory ...";
                    }
                    if (s == "Copie des assemblies vers le répertoire local") {
                        return "Kopiëren van assemblies naar lokale directory";
                    }
                    // This key uses a typographic apostrophe instead of the straight one used
                    // elsewhere. The caller's text must use the same character, or the lookup
                    // falls through to French.
                    if (s == "Comme les ressources de Mercator sont installées localement, durant cette étape, l’assistant va copier les assemblies vers le répertoire local.") {
                        return "Aangezien de resources van Mercator lokaal zijn geïnstalleerd, zal de wizard tijdens deze stap de assemblies naar de lokale directory kopiëren.";
                    }
                    if (s == "Forcer mise à jour") {
                        return "Update opleggen";
                    }
                    if (s == "L'assistant permet de suggérer aux autres utilisateurs de Mercator d'effectuer une mise à jour.") {
                        return "De wizard biedt de mogelijkheid om te suggereren aan de andere gebruikers van Mercator een update uit te voeren.";
                    }
                    if (s == "La mise à jour est terminée !") {
                        return "Update voltooid!";
                    }
                    if (s == "Fermer l'assistant ?") {
                        return "De wizard sluiten?";
                    }
                    if (s == "MercatorUpdater démarre en mode console.") {
                        return "MercatorUpdater is in console mode opgestart.";
                    }
                    if (s == "Aucun composant à télécharger.") {
                        return "Geen componenten te downloaden.";
                    }
                    if (s == "Configuration multi-dossier :") {
                        return "Multidossierconfiguratie:";
                    }
                    if (s == "Aucun framework .net 4 installé !") {
                        return "Geen .net framework 4 geïnstalleerd!";
                    }
                    if (s == "Aucun framework .net 4 Full installé !") {
                        return "Geen .net framework 4 Full geïnstalleerd!";
                    }
                    if (s == "Le framework .net 4.8 doit être installé pour utiliser cette version de Mercator !") {
                        return "De framework .net 4.8 moet worden geïnstalleerd om deze versie van Mercator te gebruiken!";
                    }
                    if (s == "Mise à jour version") {
                        return "Versie update";
                    }
                    if (s == "L'assistant permet d'activer les nouvelles fonctionnalités de Mercator.") {
                        return "De wizard biedt de mogelijkheid om de nieuwe features van Mercator te activeren.";
                    }
                    if (s == "Activer la version {0}") {
                        return "Versie {0} activeren";
                    }
                    if (s == "Le framework .net 4.8 devra bientôt être installé.") {
                        return "Het .net 4.8 framework moet binnenkort worden geïnstalleerd.";
                    }
                    if (s == "Télécharger") {
                        return "Downloaden";
                    }
                    if (s == "Mise à jour base de données") {
                        return "Database update";
                    }
                    if (s == "Cette étape va mettre à jour la base de données de Mercator.") {
                        return "Met deze stap wordt de Mercator-database bijgewerkt.";
                    }
                    if (s == "Démarrage d'une instance de Mercator...") {
                        return "Een instantie van Mercator opstarten...";
                    }
                    if (s == "Une erreur non bloquante est survenue durant cette étape :") {
                        return "Tijdens deze stap is een niet-blokkerende fout opgetreden:";
                    }
                    if (s == "Il est recommandé de démarrer manuellement ce Mercator après la mise à jour.") {
                        return "Het wordt aanbevolen om deze Mercator na de update handmatig op te starten.";
                    }
                    // The double quotes around the button word are escaped and are literal
                    // characters of both key and value, so the caller must pass them too.
                    if (s == "Vous pouvez cliquer sur \"Suivant\" pour continuer.") {
                        return "U kunt op \"Volgende\" klikken om door te gaan.";
                    }

                } else
                    if (Globals.Langue == MercatorApi.ApiLangues.English) {
                        // Example: with Globals.Langue set to English, "< Précédent" returns "<
                        // Back", and the button captions read "< Back", "Next >" and "Finish".
                        if (s == "Suivant >") {
                            return "Next >";
                        }
                        if (s == "< Précédent") {
                            return "< Back";
                        }
                        if (s == "Terminé") {
                            return "Finish";
                        }
                        if (s == "Passer cette étape") {
                            return "Skip this step";
                        }
                        if (s == "Fermer l'assistant ?") {
                            return "Close the wizard ?";
                        }
                        if (s == "Fichier non trouvé : {0} !") {
                            return "File not found : {0} !";
                        }
                        if (s == "Bienvenue dans l'assistant de mise à jour de Mercator") {
                            return "Welcome to the update wizard of Mercator";
                        }
                        if (s == "Cet assistant ne peut pas mettre à jour cette version de Mercator !") {
                            return "This wizard cannot update this version of Mercator!";
                        }
                        if (s == "Cet assistant va vous guider tout au long du processus de mise à jour de votre configuration Mercator.") {
                            return "This wizard guides you through the update process of your Mercator configuration.";
                        }
                        if (s == "Version fonctionnant toujours en mode 32 bits") {
                            return "Version always running in 32 bits mode";
                        }

                        if (s == "Pour continuer, cliquez sur Suivant.") {
                            return "To continue, click Next.";
                        }
                        // Another template: key and value each carry a single {0}, filled later by
                        // the caller's formatting call.
                        if (s == "La version {0} de cet assistant est disponible. Voulez-vous la télécharger ?") {
                            return "The version {0} of this wizard is available. Do you want to download it ?";
                        }
                        if (s == "Il faut redémarrer l'assistant !") {
                            return "The wizard must be restarted !";
                        }
                        if (s == "Configuration mono-dossier :") {
                            return "Mono-dossier configuration :";
                        }
                        if (s == "Sélection du dossier") {
                            return "Dossier selection";
                        }
                        if (s == "Cette étape vous permet de sélectionner le dossier contenant la licence qui va être utilisée pour la mise à jour.") {
                            return "This step allows you selecting the dossier to containing the license used during the update process.";
                        }
                        if (s == "Vérification de la licence") {
                            return "Check for license validity";
                        }
                        if (s == "L'assistant de mise à jour va vérifier la validité de la licence Mercator sélectionnée. Ceci requiert une connexion à Internet.") {
                            return "The update wizard needs to check the validity of the selected Mercator license. In this step, internet access is required.";
                        }
                        if (s == "Licence non enregistrée !") {
                            return "Unregistered license !";
                        }
                        if (s == "Installation locale") {
                            return "Local installation";
                        }
                        if (s == "Lors de cette étape, l'assistant va permettre de choisir un répertoire afin d'éventuellement installer les composants de Mercator sur un disque local.") {
                            return "In this step, if necessary, the wizard allows you selecting a directory in order to install the components of Mercator on a local drive.";
                        }
                        if (s == "Répertoire local :") {
                            return "Local directory :";
                        }
                        if (s == "Sélection du répertoire local de Mercator :") {
                            return "Select Mercator local directory :";
                        }
                        if (s == "Installer dans répertoire local") {
                            return "Install in local directory";
                        }
                        if (s == "Ce répertoire ne peut pas être indentique au répertoire principal de Mercator !") {
                            return "This directory must be different from the Mercator main directory !";
                        }
                        if (s == "Ce répertoire doit être sur un disque local !") {
                            return "This directory must be on a local disk !";
                        }
                        if (s == "Ce répertoire doit être vide !") {
                            return "This directory must be empty !";
                        }
                        if (s == "Réellement créer le nouveau répertoire ?") {
                            return "Are you sure you want to create the new directory ?";
                        }
                        // Same trailing-space convention as the Dutch entry for this key, so the
                        // English text also stays separated from what is appended.
                        if (s == "Impossible de créer le nouveau répertoire : ") {
                            return "Unable to create the new directory : ";
                        }
                        if (s == "Ce type d'installation est obsolète. Plus d'infos sur notre site web.") {
                            return "This type of installation is deprecated. More information on our Web site.";
                        }
                        // Fragment that occurs verbatim in the English sentence just above; keep
                        // both strings identical when editing.
                        if (s == "sur notre site web") {
                            return "on our Web site";
                        }
                        if (s == "Téléchargement des composants à mettre à jour") {
                            return "Download of components to be updated";
                        }
                        if (s == "Lors de cette étape, l'assistant va télécharger les différents composants de Mercator qui doivent être mis à jour.") {
                            return "In this step, the wizard downloads the components of Mercator that need to be updated.";
                        }
                        if (s == "Décompression des composants à mettre à jour") {
                            return "Extraction of components to be updated";
                        }
                        if (s == "Lors de cette étape, l'assistant va décomprimer les différents composants de Mercator qui doivent être mis à jour.") {
                            return "In this step, the wizard extracts the components of Mercator that need to be updated.";
                        }
                        if (s == "Configuration du niveau de confiance") {
                            return "Trust level configuration";
                        }
                        if (s == "Cliquez sur Suivant pour enregistrer le chemin vers Mercator comme étant de confiance.") {
                            return "Click on Next to register the path Mercator as trusted.";
                        }
                        if (s == "Copie en cours vers le répertoire local...") {
                            return "Copying files to local path...";
                        }
                        if (s == "Copie des assemblies vers le répertoire local") {
                            return "Copy of assemblies to local path";
                        }
                        // Same typographic apostrophe in the key as in the Dutch table; a straight
                        // apostrophe from the caller would not match.
                        if (s == "Comme les ressources de Mercator sont installées localement, durant cette étape, l’assistant va copier les assemblies vers le répertoire local.") {
                            return "As the resources of Mercator are installed locally, during this step, the wizard will copy the assemblies to the local path.";
                        }
                        if (s == "Forcer mise à jour") {
                            return "Force update";
                        }
                        if (s == "L'assistant permet de suggérer aux autres utilisateurs de Mercator d'effectuer une mise à jour.") {
                            return "The wizard allows to suggest other Mercator users to perform an update.";
                        }
                        if (s == "La mise à jour est terminée !") {
                            return "Update completed !";
                        }
                        if (s == "Fermer l'assistant ?") {
                            return "Close the wizard ?";
                        }
                        if (s == "MercatorUpdater démarre en mode console.") {
                            return "MercatorUpdater starts in console mode.";
                        }
                        if (s == "Aucun composant à télécharger.") {
                            return "No components to download.";
                        }
                        if (s == "Configuration multi-dossier :") {
                            return "Multi-dossier configuration :";
                        }
                        if (s == "Aucun framework .net 4 installé !") {
                            return "No framework .net 4 installed!";
                        }
                        if (s == "Aucun framework .net 4 Full installé !") {
                            return "No framework .net 4 Full installed!";
                        }
                        if (s == "Le framework .net 4.8 doit être installé pour utiliser cette version de Mercator !") {
                                return "The framework .net 4.8 must be installed to run this version of Mercator!";
                        }
                        if (s == "Mise à jour version") {
                            return "Version update";
                        }
                        if (s == "L'assistant permet d'activer les nouvelles fonctionnalités de Mercator.") {
                            return "The wizard allows to activate the new features in Mercator.";
                        }
                        if (s == "Activer la version {0}") {
                            return "Activate version {0}";
                        }
                        if (s == "Le framework .net 4.8 devra bientôt être installé.") {
                            return "The .net 4.8 framework will have to be installed soon.";
                        }
                        if (s == "Télécharger") {
                            return "Download";
                        }
                        if (s == "Mise à jour base de données") {
                            return "Database update";
                        }
                        if (s == "Cette étape va mettre à jour la base de données de Mercator.") {
                            return "This step will update the Mercator database.";
                        }
                        if (s == "Démarrage d'une instance de Mercator...") {
                            return "Starting an instance of Mercator...";
                        }
                        if (s == "Une erreur non bloquante est survenue durant cette étape :") {
                            return "A non-blocking error occurred during this step:";
                        }
                        if (s == "Il est recommandé de démarrer manuellement ce Mercator après la mise à jour.") {
                            return "It is recommended to manually start this Mercator after the update.";
                        }
                        if (s == "Vous pouvez cliquer sur \"Suivant\" pour continuer.") {
                            return "You can click \"Next\" to continue.";
                        }

                } else
                    if (Globals.Langue == MercatorApi.ApiLangues.Deutsch) {
                        // Example: with Globals.Langue set to German, "Suivant >" returns "Weiter
                        // >" and "Terminé" returns "Abschließen".
                        if (s == "Suivant >") {
                            return "Weiter >";
                        }
                        if (s == "< Précédent") {
                            return "< Zurück";
                        }
                        if (s == "Terminé") {
                            return "Abschließen";
                        }
                        if (s == "Passer cette étape") {
                            return "Diesen Schritt überspringen";
                        }
                        if (s == "Fermer l'assistant ?") {
                            return "Den Assistenten beenden?";
                        }
                        if (s == "Fichier non trouvé : {0} !") {
                            return "Datei nicht gefunden: {0}!";
                        }
                        if (s == "Bienvenue dans l'assistant de mise à jour de Mercator") {
                            return "Willkommen zum Aktualisierungs-Assistenten von Mercator";
                        }
                        if (s == "Cet assistant ne peut pas mettre à jour cette version de Mercator !") {
                            return "Dieser Assistent kann nicht diese Version von Mercator aktualisieren!";
                        }
                        if (s == "Cet assistant va vous guider tout au long du processus de mise à jour de votre configuration Mercator.") {
                            return "Dieser Assistent führt Sie durch den Updateprozess Ihrer Mercator Konfiguration.";
                        }
                        if (s == "Version fonctionnant toujours en mode 32 bits") {
                            return "Diese Version arbeitet immer im 32-Bit-Modus";
                        }


                        if (s == "Pour continuer, cliquez sur Suivant.") {
                            return "Klicken Sie zum Fortfahren auf Weiter.";
                        }
                        if (s == "La version {0} de cet assistant est disponible. Voulez-vous la télécharger ?") {
                            return "Die Version {0} dieses Assistenten ist verfügbar. Möchten Sie diese Version herunterladen?";
                        }
                        if (s == "Il faut redémarrer l'assistant !") {
                            return "Der Assistent muss neu gestartet werden!";
                        }
                        if (s == "Configuration mono-dossier :") {
                            return "Monoordner-Konfiguration:";
                        }
                        if (s == "Sélection du dossier") {
                            return "Auswahl des Ordners";
                        }
                        if (s == "Cette étape vous permet de sélectionner le dossier contenant la licence qui va être utilisée pour la mise à jour.") {
                            return "In diesem Schritt können Sie den Ordner auswählen, der die für den Update-Prozess genutzte Lizenz enthält.";
                        }
                        if (s == "Vérification de la licence") {
                            return "Prüfung der Gültigkeit der Lizenz";
                        }
                        if (s == "L'assistant de mise à jour va vérifier la validité de la licence Mercator sélectionnée. Ceci requiert une connexion à Internet.") {
                            return "Der Aktualisierungs-Assistent muss die Gültigkeit der ausgewählten Mercator-Lizenz prüfen. Hierzu wird eine Internetverbindung benötigt.";
                        }
                        if (s == "Licence non enregistrée !") {
                            return "Nicht registrierte Lizenz!";
                        }
                        if (s == "Installation locale") {
                            return "Lokale Installation";
                        }
                        if (s == "Lors de cette étape, l'assistant va permettre de choisir un répertoire afin d'éventuellement installer les composants de Mercator sur un disque local.") {
                            return "In diesem Schritt können Sie bei Bedarf ein Verzeichnis auswählen, um die Komponenten von Mercator auf einer lokalen Festplatte zu installieren.";
                        }
                        if (s == "Répertoire local :") {
                            return "Lokales Verzeichnis:";
                        }
                        if (s == "Sélection du répertoire local de Mercator :") {
                            return "Wählen Sie das lokale Mercator-Verzeichnis aus:";
                        }
                        if (s == "Installer dans répertoire local") {
                            return "Im lokalen Verzeichnis installieren";
                        }
                        if (s == "Ce répertoire ne peut pas être indentique au répertoire principal de Mercator !") {
                            return "Dieses Verzeichnis darf nicht das Mercator-Hauptverzeichnis sein!";
                        }
                        if (s == "Ce répertoire doit être sur un disque local !") {
                            return "Dieses Verzeichnis muss sich auf einer lokalen Festplatte befinden!";
                        }
                        if (s == "Ce répertoire doit être vide !") {
                            return "Dieses Verzeichnis muss leer sein!";
                        }
                        if (s == "Réellement créer le nouveau répertoire ?") {
                            return "Neues Verzeichnis wirklich anlegen?";
                        }
                        // Trailing space kept after the colon, as in the other two tables, so
                        // appended text stays separated.
                        if (s == "Impossible de créer le nouveau répertoire : ") {
                            return "Kann neues Verzeichnis nicht anlegen: ";
                        }
                        if (s == "Ce type d'installation est obsolète. Plus d'infos sur notre site web.") {
                            return "Dieser Einrichtungstyp ist veraltet. Mehr Nachrichten auf unserer Webseite.";
                        }
                        // Fragment matching the end of the German sentence above; both entries
                        // must change together.
                        if (s == "sur notre site web") {
                            return "auf unserer Webseite";
                        }
                        if (s == "Téléchargement des composants à mettre à jour") {
                            return "Download der zu aktualisierenden Komponenten";
                        }
                        if (s == "Lors de cette étape, l'assistant va télécharger les différents composants de Mercator qui doivent être mis à jour.") {
                            return "In diesem Schritt lädt der Assistent die Komponenten von Mercator herunter, die aktualisiert werden müssen.";
                        }
                        if (s == "Décompression des composants à mettre à jour") {
                            return "Extraktion der zu aktualisierenden Komponenten";
                        }
                        if (s == "Lors de cette étape, l'assistant va décomprimer les différents composants de Mercator qui doivent être mis à jour.") {
                            return "In diesem Schritt werden die Komponenten von Mercator, die aktualisiert werden müssen, entpackt.";
                        }
                        if (s == "Configuration du niveau de confiance") {
                            return "Konfiguration des Vertrauensniveaus";
                        }
                        if (s == "Cliquez sur Suivant pour enregistrer le chemin vers Mercator comme étant de confiance.") {
                            return "Klicken Sie auf Weiter, um den Pfad zu Mercator als vertrauenswürdigen Pfad zu speichern.";
                        }
                        if (s == "Copie en cours vers le répertoire local...") {
                            return "Dateien werden in lokales Verzeichnis kopiert...";
                        }
                        if (s == "Copie des assemblies vers le répertoire local") {
                            return "Assemblies zum lokalen Verzeichnis kopieren";
                        }
                        if (s == "Comme les ressources de Mercator sont installées localement, durant cette étape, l’assistant va copier les assemblies vers le répertoire local.") {
                            return "Weil die Mercator-Ressourcen lokal installiert sind, wird der Assistent in diesem Schritt die Assemblies zum lokalen Verzeichnis kopieren.";
                        }
                        if (s == "Forcer mise à jour") {
                            return "Update verhängen";
                        }
                        if (s == "L'assistant permet de suggérer aux autres utilisateurs de Mercator d'effectuer une mise à jour.") {
                            return "Der Assistent erlaubt, den anderen Benutzern von Mercator vorzuschlagen, eine Aktualisierung auszuführen.";
                        }
                        if (s == "La mise à jour est terminée !") {
                            return "Aktualisierung abgeschlossen!";
                        }
                        if (s == "Fermer l'assistant ?") {
                            return "Den Assistenten schließen?";
                        }
                        if (s == "MercatorUpdater démarre en mode console.") {
                            return "MercatorUpdater start im Konsolenmodus.";
                        }
                        if (s == "Aucun composant à télécharger.") {
                            return "Keine Komponenten zum Download.";
                        }
                        if (s == "Configuration multi-dossier :") {
                            return "Multiordner-Konfiguration:";
                        }
                        if (s == "Aucun framework .net 4 installé !") {
                            return "Kein Framework .net 4 installiert!";
                        }
                        if (s == "Aucun framework .net 4 Full installé !") {
                            return "Kein Framework .net 4 Full installiert!";
                        }
                        if (s == "Le framework .net 4.8 doit être installé pour utiliser cette version de Mercator !") {
                            return "Das Framework .net 4.8 muss installiert sein, um diese Version von Mercator auszuführen!";
                        }
                        if (s == "Mise à jour version") {
                            return "Version-Update";
                        }
                        if (s == "L'assistant permet d'activer les nouvelles fonctionnalités de Mercator.") {
                            return "Der Assistent aktiviert die neuen Funktionen von Mercator.";
                        }
                        if (s == "Activer la version {0}") {
                            return "Aktivieren Sie Version {0}";
                        }
                        if (s == "Le framework .net 4.8 devra bientôt être installé.") {
                            return "Das .net 4.8-Framework muss bald installiert werden.";
                        }
                        if (s == "Télécharger") {
                            return "Download";
                        }
                        if (s == "Mise à jour base de données") {
                            return "Datenbankaktualisierung";
                        }
                        if (s == "Cette étape va mettre à jour la base de données de Mercator.") {
                            return "Dieser Schritt aktualisiert die Mercator-Datenbank.";
                        }
                        if (s == "Démarrage d'une instance de Mercator...") {
                            return "Starten einer Instanz von Mercator...";
                        }
                        if (s == "Une erreur non bloquante est survenue durant cette étape :") {
                            return "Während dieses Schritts ist ein nicht blockierender Fehler aufgetreten:";
                        }
                        if (s == "Il est recommandé de démarrer manuellement ce Mercator après la mise à jour.") {
                            return "Es wird empfohlen, diesen Mercator nach dem Update manuell zu starten.";
                        }
                        if (s == "Vous pouvez cliquer sur \"Suivant\" pour continuer.") {
                            return "Sie können auf \"Weiter\" klicken, um fortzufahren.";
                        }

                    }
            // Fallback for untranslated texts, unlisted languages and null input: the caller
            // receives exactly what it passed, so a missing entry shows French instead of failing.
            return s;
        }


        //#endregion

        //#region "AnswerYesNo"
        static internal bool AnswerYesNo(string Message) {
            // Modal Yes/No question owned by wizardForm, with an empty caption and Yes as the
            // default button, so pressing Enter answers yes. Only DialogResult.Yes gives true;
            // every other result gives false. Unlike Stop, it has no console-mode branch and
            // always shows a window.
            return MessageBox.Show(wizardForm, Message, "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
        }
        //#endregion

        //#region "Answer3Buttons"
        static internal int Answer3Buttons(string Message) {
            // Yes/No/Cancel question owned by wizardForm. No default button is passed, so
            // MessageBox uses the first one, Yes.
            DialogResult returnStr = MessageBox.Show(wizardForm, Message, "", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            // Maps the result to 1 for Yes, 2 for No and 3 for anything else. Cancel and closing
            // the box with Esc or the title bar both give DialogResult.Cancel and therefore 3.
            if (returnStr == DialogResult.Yes) return 1; else
                if (returnStr == DialogResult.No) return 2; else return 3;
        }
        //#endregion

        //#region "Stop"
        static internal void Stop(string Message) {
            // In console mode the message goes only through ConsoleWriteLine, which itself writes
            // nothing unless Globals.consoleSb is set. No window is shown, and the method returns
            // before touching the DotNetBar message box.
            if (Globals.isConsoleMode) {
                ConsoleWriteLine(Message);
                return;
            }
            // ButtonsDividerVisible is a static MessageBoxEx setting, so turning it off here also
            // affects every later MessageBoxEx in the process, not just this one.
            MessageBoxEx.ButtonsDividerVisible = false;
            // OK box with the information icon and an empty caption, modal to wizardForm when that
            // field is set.
            MessageBoxEx.Show(wizardForm, Message, "", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        //#endregion

        //#region "isLimitedTo32Bits"
        static internal bool isLimitedTo32Bits(string exe) {
            // A missing path returns false instead of reaching FileVersionInfo.GetVersionInfo,
            // which throws FileNotFoundException for a file that does not exist.
            if (!System.IO.File.Exists(exe)) return false;
            //
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(exe);
            // The answer rests only on the product name in the file's version resource. Contains
            // is ordinal and case-sensitive: a product name containing "32 bits" gives true, while
            // "32 Bits" or "32-bits" gives false. A file without a product name yields null, which
            // ?? turns into false.
            return fvi.ProductName?.Contains("32 bits") ?? false;
        }
        //#endregion

        //#region "ConsoleWriteLine"
        internal static void ConsoleWriteLine(string s) {
            // Console output and the log buffer are tied together: with no buffer, the line is
            // neither printed nor stored.
            if (Globals.consoleSb == null) return;
            //
            string s2 = DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " : " + s;
            // The prefix is day/month/year followed by a 24-hour hour:minute stamp with no
            // seconds. The '/' in the custom format is replaced by the current culture's date
            // separator, so the prefix can differ between machines.
            Console.WriteLine(s2);
            // The same stamped text goes to the buffer, one line per call, so the buffer keeps the
            // calls in order and matches what the console showed.
            Globals.consoleSb.AppendLine(s2);
        }
        //#endregion

        //#region "IsGlassEnabled"
        internal static bool IsGlassEnabled {
            // Evaluated on every read with no caching, so each ChangeForeColor call queries DWM
            // again and follows composition being switched on or off while the wizard runs.
            get {
                // Desktop composition and dwmapi.dll exist only from Windows major version 6
                // onward. Returning early avoids loading a missing DLL on older systems.
                if (Environment.OSVersion.Version.Major < 6) return false;
                // Declared with PreserveSig = false, so the marshaller checks the function's
                // HRESULT: a failure becomes an exception, and the out BOOL becomes the return
                // value.
                return DwmIsCompositionEnabled();
            }
        }
        //#endregion

        //#region "ChangeForeColor"
        internal static void ChangeForeColor(Control c) {
            // Only Label and PanelEx instances are recoloured. Any other control falls past both
            // checks and is left as it is, and child controls are never visited, so containers
            // must be handled by the caller one control at a time.
            if (c is Label) {
                Label l = (Label)c;
                // With composition on, labels use the system text colour. Otherwise the colour
                // comes from the DotNetBar renderer's form colour table.
                if (IsGlassEnabled) {
                    l.ForeColor = SystemColors.ControlText;
                } else {
                    // The cast requires GlobalManager.Renderer to be an Office2007Renderer or a
                    // subclass of it; with another renderer it throws InvalidCastException.
                    DevComponents.DotNetBar.Rendering.Office2007ColorTable clr = ((DevComponents.DotNetBar.Rendering.Office2007Renderer)GlobalManager.Renderer).ColorTable;
                    l.ForeColor = clr.Form.TextColor;
                }
                return;
            }
            if (c is PanelEx) {
                PanelEx pnl = (PanelEx)c;
                // UseMnemonic false makes the panel show '&' literally instead of treating it as
                // an access-key marker, which matters for translated texts or paths that contain
                // that character.
                pnl.Style.UseMnemonic = false;
                if (IsGlassEnabled) {
                    // Both the colour scheme part and the explicit colour are set, and the source
                    // of the colour follows the same composition rule as the Label branch.
                    pnl.Style.ForeColor.ColorSchemePart = eColorSchemePart.WindowText;
                    pnl.Style.ForeColor.Color = SystemColors.ControlText;
                } else {
                    DevComponents.DotNetBar.Rendering.Office2007ColorTable clr = ((DevComponents.DotNetBar.Rendering.Office2007Renderer)GlobalManager.Renderer).ColorTable;
                    pnl.Style.ForeColor.ColorSchemePart = eColorSchemePart.WindowText;
                    pnl.Style.ForeColor.Color = clr.Form.TextColor;
                }
                return;
            }
        }
        //#endregion

        //#region "GetSystemImage"
        internal static Image GetSystemImage(MessageBoxIcon icon) {
            // Draws a system icon into a new Bitmap of the icon's size. Several MessageBoxIcon
            // members share one value (Asterisk and Information, Error and Hand, Exclamation and
            // Warning), so the first matching test picks the icon. For example, Information yields
            // SystemIcons.Asterisk and Hand yields SystemIcons.Error.
            Icon _icn = null;
            if (icon == MessageBoxIcon.Asterisk) _icn = SystemIcons.Asterisk;
            else if (icon == MessageBoxIcon.Error) _icn = SystemIcons.Error;
            else if (icon == MessageBoxIcon.Exclamation) _icn = SystemIcons.Exclamation;
            else if (icon == MessageBoxIcon.Hand) _icn = SystemIcons.Hand;
            else if (icon == MessageBoxIcon.Information) _icn = SystemIcons.Information;
            else if (icon == MessageBoxIcon.Question) _icn = SystemIcons.Question;
            else if (icon == MessageBoxIcon.Warning) _icn = SystemIcons.Warning;
            if (_icn == null) return null;
            //
            Bitmap _ico_bmp = new Bitmap(_icn.Width, _icn.Height);
            // Runs before drawing, while the bitmap is still empty, so only the background is
            // affected and the icon pixels drawn afterwards keep their colours.
            _ico_bmp.MakeTransparent();
            //
            using (Graphics g = Graphics.FromImage(_ico_bmp)) {
                // cf http://www.codeproject.com/KB/cs/drawicon.aspx
                if (Environment.Version.Build <= 3705 && Environment.Version.Revision == 288 && Environment.Version.Major == 1 && Environment.Version.Minor == 0) {
                    // This branch runs only for runtime version 1.0 build 3705 revision 288 and
                    // draws through the DrawIconEx import on the raw device context. On the
                    // runtime this program is built for, Major is not 1, so the managed DrawIcon
                    // path below runs instead.
                    IntPtr hdc = g.GetHdc();
                    // The device context is released in finally because, while GetHdc holds it,
                    // the Graphics object cannot be used, and disposing it with the handle still
                    // held would fail.
                    try
                    { DrawIconEx(hdc, 0, 0, _icn.Handle, _icn.Width, _icn.Height, 0, IntPtr.Zero, 0x0003); }
                    finally
                    { g.ReleaseHdc(hdc); }
                } else if (_icn.Handle != IntPtr.Zero) {
                    // Drawing errors are swallowed, so a failed draw still returns the empty
                    // transparent bitmap instead of an exception. An icon with a zero handle is
                    // not drawn at all.
                    try { g.DrawIcon(_icn, 0, 0); }
                    catch { }
                }
            }
            // The returned Bitmap is not stored anywhere, so the caller owns it and must dispose
            // it.
            return _ico_bmp;
        }
        //#endregion

        //#region "GetWorkingArea"
        internal static Rectangle GetWorkingArea() {
            // Prefers the primary screen's working area (its bounds minus the taskbar and docked
            // bars), then the first screen listed, and finally the screen nearest the point (50,
            // 50). A rectangle is therefore returned in every case.
            if (Screen.PrimaryScreen != null)
                return Screen.PrimaryScreen.WorkingArea;
            else if (Screen.AllScreens != null && Screen.AllScreens.Length > 0)
                return Screen.AllScreens[0].WorkingArea;
            else
                return Screen.GetWorkingArea(new Point(50, 50));
        }
        //#endregion

        //#region "suffixExtCompta"
        internal static string suffixExtCompta(ExtComptaEnum xCompta) {
            // Maps the three known external accounting values to short suffixes. Any other value,
            // including a number cast to the enum, falls through to an ApplicationException that
            // names the value, so a caller never receives an empty suffix; a new enum member needs
            // its own line here.
            if (xCompta == ExtComptaEnum.Bob) return "Bob";
            if (xCompta == ExtComptaEnum.Popsy) return "Pop";
            if (xCompta == ExtComptaEnum.Winbooks) return "Wbk";
            //
            throw new ApplicationException(xCompta.ToString() + " not known as external accounting !");
        }
        //#endregion

        //#region "deleteAllPrevious"
        /// <summary>
        /// Supprime tous les fichiers MercatorXXX.exe et JutilsXXX.dll (XXX = Previous)
        /// </summary>
        static internal void deleteAllPrevious(ref string previous, ref string previous2, ref string previous3) {
            // Each of the three names is a path prefix. Files matching it are deleted, and then
            // the variable passed by ref is extended with Ident(), so the caller gets back a
            // different name for its next use. previous is required because it is used without a
            // null check; previous2 and previous3 are optional and, when null, are skipped and
            // stay null.
            string[] files;
            // The pattern ends in '*', so every file in the folder from JustPath whose name starts
            // with the prefix is listed; a prefix XPrev covers XPrev.exe, XPrev.dll and XPrev2.dll
            // alike. A missing folder makes Directory.GetFiles throw, and that exception is not
            // caught here.
            files = Directory.GetFiles(MercatorApi.Api.JustPath(previous), MercatorApi.Api.JustFName(previous + "*"));

            // Deletions are independent: a file that cannot be removed, for example because it is
            // still in use, is skipped silently and the loop continues with the next one, so some
            // matches may remain on disk.
            foreach (string f in files) {
                try {
                    File.Delete(f);
                } catch {
                }
            }

            // Extended only after the deletion loop, so the search uses the old prefix and the
            // caller receives the new one. If previous was P and Ident() returns I, the caller now
            // holds P followed by I, and a second call would search for that longer prefix.
            previous = previous + MercatorApi.Api.Ident();


            // Same delete-then-extend sequence as for previous, applied only when a second name is
            // given.
            if (previous2 != null) {
                files = Directory.GetFiles(MercatorApi.Api.JustPath(previous2), MercatorApi.Api.JustFName(previous2 + "*"));
                foreach (string f in files) {
                    try {
                        File.Delete(f);
                    } catch {
                    }
                }

                // Only the caller's second variable changes here; previous and previous3 are
                // unaffected by this step.
                previous2 = previous2 + MercatorApi.Api.Ident();
            }

            // The third optional name is handled the same way. The three names are processed in
            // order, so an exception from an earlier GetFiles call stops the later ones and leaves
            // their variables unextended.
            if (previous3 != null) {
                files = Directory.GetFiles(MercatorApi.Api.JustPath(previous3), MercatorApi.Api.JustFName(previous3 + "*"));
                foreach (string f in files) {
                    try {
                        File.Delete(f);
                    } catch {
                    }
                }

                previous3 = previous3 + MercatorApi.Api.Ident();
            }
        }
        //#endregion
    }
}
