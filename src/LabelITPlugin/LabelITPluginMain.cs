/*
 * Holds the plugin's whole state and logic: named label sets, each mapping element GUIDs to a
 * single label name, and one current set whose labels drive element colors, visibility, counts and
 * parameter sums in the viewer. OnLoad wires the host callbacks, loads the language texts and
 * creates the read-only default set. OnModelLoad rebuilds the GUID-to-object cache and prunes
 * stale assignments before repainting. Stored data keys elements by GUID and maps them back to
 * viewer object IDs through a cache that is also filled lazily, and several edit paths end by
 * recounting with UpdateLabelCounts, reapplying visibility with RefreshVisibility and redrawing
 * the window. CSV export and import move every non-read-only set, and an unregistered copy caps
 * labeled elements at 50, user sets at 2 on import, and samples exported and imported data at
 * random.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BIMVision;

namespace LabelITPlugin
{
    /// <summary>
    /// Plugin object the host drives through the overridden Plugin members (GetPluginInfo, OnLoad,
    /// OnUnload), while the viewer callbacks and the ProgressForm window call the public methods
    /// below; all of them share the label-set dictionary, the current set name and the GUID cache.
    /// </summary>
    public class LabelITPluginMain : Plugin
    {

        // ================================================================================
        // Stan etykiet i zestawów
        // ================================================================================

        private const string NONE_LABEL_SET_KEY = "<brak>";

        // Dictionary przechowujący wszystkie zestawy etykiet: Name -> LabelSet
        private Dictionary<string, LabelSet> labelSets = new Dictionary<string, LabelSet>();

        // Nazwa aktualnie wybranego zestawu etykiet
        private string currentLabelSetName = NONE_LABEL_SET_KEY;

        // Lista parametrów używanych do obliczania sum wartości etykiet
        public List<string> SelectedSumParameters = new List<string>();

        // Przechowuje identyfikator grupy z przyciskami w menu kontekstowym
        private int contextMenuGroup = -1;

        // Przechowuje ID przycisków rozwijanych i ich przycisków w menu kontekstowym
        private List<int> contextMenuButtons = new List<int>();

        #region LabelSet Management

        /// <summary>
        /// Serializes OnLoad and OnUnload, so the isLoaded test and the setup or teardown that
        /// follows run as one step.
        /// </summary>
        private readonly object loadLock = new object();
        /// <summary>
        /// Guards creation, use and disposal of mainForm in OnShowWindow, SafeInvokeOnMainForm and
        /// OnUnload; the other methods read mainForm without taking it.
        /// </summary>
        private readonly object mainFormLock = new object();

        /// <summary>
        /// Copied from the host in OnLoad; when false, the assignment paths cap a set at 50 labeled
        /// elements, export writes about half of the labels and assignments, and import limits both
        /// the number of sets and the labels per set.
        /// </summary>
        public bool IsRegistered { get; private set; } = false;

        /// <summary>
        /// Fills the descriptor the host reads for the plugin's name, contact fields and
        /// description; the help folder points at the data folder that sits beside the DLL.
        /// </summary>
        public override void GetPluginInfo(ref PluginInfo info)
        {
            // DLLExport GetPluginInfo wrapper
            info.name = "SmartLabel";
            info.producer = "Example Plugin Studio";
            info.www = "www.plugin-studio.example";
            info.email = "contact@plugin-studio.example";
            info.description = "Organize, track and visualize BIM elements using customizable labels and automated color coding";

            // pobieranie ścieżki DLL
            try
            {
                // Uses the location of the executing assembly, so the data folder is found next to
                // the DLL wherever the plugin is installed; SetButtonIcon and LoadLanguageFile
                // repeat the same lookup.
                string dllFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                // odwołanie do danych pluginu
                string pluginDataPath = Path.Combine(dllFolder, "SmartLabelPlugin_data");
                info.help_directory = pluginDataPath;
            }
            catch
            {
                // Any failure while building the path leaves the host without a help folder
                // instead of letting the descriptor call throw.
                info.help_directory = null;
            }

            info.update_url = null;
        }

        // DLLExport GetPluginKey wrapper
        public override byte[] GetPluginKey()
        {
            // placeholder: klucz wtyczki wydany przez producenta przeglądarki
            return new byte[] { 0x00 };
        }
        
        // DLLExport OnLoad wrapper
        // wykonywane po załadowaniu wtyczki - musi zostać skonfigurowanie jakie callbacki będą używane, np. OnModelLoad, OnContextMenu itd.
        public override void OnLoad(PLUGIN_ID pid, bool registered, IntPtr viewerHwnd)
        {
            // OnLoad may be reached more than once; the lock and the isLoaded flag make every
            // later call return without registering callbacks, buttons or the default set a second
            // time.
            lock (loadLock)
            {
                if (isLoaded)
                    return;

                // Every other method reaches the viewer through this wrapper, so it must exist
                // before any callback below can fire; the methods that test api for null return
                // early if they run before this point.
                api = new ApiWrapper(pid);

                IsRegistered = registered;
                this.viewerHwnd = viewerHwnd;

                // register callback
                api.OnModelLoad(new Api.callback_fun(this.OnModelLoad));
                
                // Załaduj teksty z pliku językowego
                LoadLanguageFile();
                
                // Utwórz przycisk "bez grupy" - widoczny w głównym interfejsie VIEWER3D
                btnShowWindow = api.CreateButton(0, OnShowWindow);
                
                // Ustaw tekst przycisku z wykorzystaniem tekstów językowych
                string tooltipText = api.GetText("plugin_tooltip");
                // A missing or empty tooltip text falls back to a fixed Polish default, so the
                // button is never left without a tooltip.
                if (string.IsNullOrEmpty(tooltipText))
                    tooltipText = "Zarządzanie etykietami";
                    
                api.SetButtonText(btnShowWindow, "SmartLabel", tooltipText);
                
                // Załaduj ikonę przycisku z plików ikon
                SetButtonIcon();

                // tworzenie grupy do przypisywania etykiet na włąsne potrzeby
                contextMenuGroup = api.CreateGroup(0, "SmartLabel_Context_Hidden");
                // The group only hosts the dropdown and label buttons that OnContextMenu creates;
                // hiding it keeps them off the main toolbar, while AddContextButton still places
                // the dropdown in the right-click menu.
                api.ShowGroup(contextMenuGroup, false); // domyślnie ukryta

                // Rejestruj callback menu kontekstowego
                api.OnContextMenu(() => OnContextMenu());

                // Inicjalizacja domyślnego zestawu <brak>
                InitializeDefaultLabelSet();

                // Set last, after the default set exists; the default set's name comes from
                // GetText, which is why the language file is loaded earlier in this method.
                isLoaded = true;
            }
        }

        // Ustawia ikony przycisku z plików graficznych
        private void SetButtonIcon()
        {
            // Each icon is applied only when its file exists, so a missing large icon leaves the
            // button as CreateButton made it; any exception is dropped so a bad image file never
            // stops the plugin from loading.
            try
            {
                string dllFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string pluginDataFolder = Path.Combine(dllFolder, "SmartLabelPlugin_data");
                string largeIconPath = Path.Combine(pluginDataFolder, "icon.png");
                string smallIconPath = Path.Combine(pluginDataFolder, "icon_small.png");
                
                // Ikona 50x50 jest obowiązkowa
                if (File.Exists(largeIconPath))
                    api.SetButtonImage(btnShowWindow, largeIconPath);
                
                // Ikona 20x20 jest opcjonalna (fallback na large_icon jeśli brak)
                if (File.Exists(smallIconPath))
                    api.SetButtonSmallImage(btnShowWindow, smallIconPath);
            }
            catch (Exception)
            {
                // pomijamy błędy
            }
        }
        
        // Ładuje plik językowy
        private void LoadLanguageFile()
        {
            // The file name is "lang." plus the host's language code, e.g. a code of "pl" looks
            // for lang.pl in the data folder; when that file is absent lang.en is tried, and if
            // neither exists nothing is loaded and callers depend on the defaultValue passed to
            // GetText.
            try
            {
                // Pobieranie aktualnego języka z azstawień VIEWER3D
                string currentLang = api.GetLanguage();
                
                // Odnoszenie do pliku lang
                string dllFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string pluginDataFolder = Path.Combine(dllFolder, "SmartLabelPlugin_data");
                string langFilePath = Path.Combine(pluginDataFolder, "lang." + currentLang);
                
                if (File.Exists(langFilePath))
                {
                    api.LoadTexts(langFilePath);
                }
                else
                {
                    // Fallback dla angielskiego jeśli wybrany język nie istnieje
                    langFilePath = Path.Combine(pluginDataFolder, "lang.en");
                    if (File.Exists(langFilePath))
                    {
                        api.LoadTexts(langFilePath);
                    }
                }
            }
            catch (Exception)
            {
                // pomijanie błędów
            }
        }
        
        // Z wykorzystaniem tekstów językowych (metoda pomocnicza)
        public string GetText(string key, string defaultValue = "")
        {
            // Returns the loaded text for key, or defaultValue when the host answers with null or
            // empty text; e.g. GetText("msg_success", "Sukces") yields "Sukces" when no language
            // file supplied that key.
            string result = api.GetText(key);
            return !string.IsNullOrEmpty(result) ? result : defaultValue;
        }

        // DLLExport OnModelLoad wrapper
        private void OnModelLoad()
        {
            // Runs on each model load; the cache has to be rebuilt first because the pruning below
            // tests GUIDs against it, and only then are colors and counts recomputed for the
            // current set.
            if (api == null)
                return;

            // przebudowa cache GUID -> OBJECT_ID
            RebuildGuidCache();

            // Only the current set is pruned; assignments in the other sets keep any GUIDs the new
            // model lacks until those sets are current during a later load.
            LabelSet currentSet = GetCurrentLabelSet();

            BIMVision.OBJECT_ID[] allObjects = api.GetAllObjects();
            // A null object list returns before pruning, leaving the set's assignments and the
            // viewer colors as they were.
            if (allObjects == null)
                return;

            // usuwanie elementów które zostały usunięte z zamodelu lub zmienione na inne GUID 
            List<string> toRemove = new List<string>();
            // GUIDs are collected first and removed in a second loop, because removing from a
            // Dictionary while enumerating its keys throws.
            foreach (string guid in currentSet.ElementLabels.Keys)
            {
                // A GUID missing from the rebuilt cache counts as gone from the model; e.g. an
                // element whose GUID changed between loads loses its label in the current set.
                if (!guidToObjectIdCache.ContainsKey(guid))
                    toRemove.Add(guid);
            }
            foreach (string guid in toRemove)
                currentSet.ElementLabels.Remove(guid);

            // przypisanie kolorów etykiet z bieżącego zestawu
            ApplyCurrentLabelSetColors();

            // aktualizacja statystyk
            UpdateLabelCounts();
        }

        // Inicjalizuje pusty zestaw <brak>
        private void InitializeDefaultLabelSet()
        {
            // The default set's key is the translated "labelset_none" text, holding no labels and
            // marked read-only; an existing set with that name is kept, and in both cases it
            // becomes current. The lock is re-entrant, so GetCurrentLabelSet can call this while
            // already holding it.
            lock (labelSetsLock)
            {
                string defaultSetName = GetText("labelset_none", "<none>");
                if (!labelSets.ContainsKey(defaultSetName))
                {
                    labelSets[defaultSetName] = new LabelSet
                    {
                        Name = defaultSetName,
                        Labels = new Dictionary<string, LabelData>(),
                        ElementLabels = new Dictionary<string, string>(),
                        IsReadOnly = true
                    };
                }
                // Made current unconditionally, so calling this method also switches away from
                // whatever set was selected before.
                currentLabelSetName = defaultSetName;
            }
        }

        // Zwraca aktualny aktywny zestaw etykiet
        public LabelSet GetCurrentLabelSet()
        {
            // A current name with no entry, e.g. after DeleteLabelSet, OnUnload or a temporary
            // switch to NONE_LABEL_SET_KEY, is resolved by recreating and selecting the default
            // set, so callers always receive a set and never need a null check.
            lock (labelSetsLock)
            {
                if (!labelSets.ContainsKey(currentLabelSetName))
                    InitializeDefaultLabelSet();
                return labelSets[currentLabelSetName];
            }
        }

        // Zwraca listę nazw wszystkich zestawów etykiet
        public List<string> GetLabelSetNames()
        {
            lock (labelSetsLock)
            {
                // Returns a sorted copy, so callers can iterate it while sets are added or
                // removed.
                return labelSets.Keys.OrderBy(k => k).ToList();
            }
        }

        // Tworzy nowy pusty zestaw etykiet
        public bool CreateLabelSet(string name)
        {
            lock (labelSetsLock)
            {
                // Blank names and names already present return false without changes; keys use the
                // dictionary's default case-sensitive comparison, so "A" and "a" are separate
                // sets.
                if (string.IsNullOrWhiteSpace(name) || labelSets.ContainsKey(name))
                    return false;

                labelSets[name] = new LabelSet
                {
                    Name = name,
                    Labels = new Dictionary<string, LabelData>(),
                    ElementLabels = new Dictionary<string, string>(),
                    IsReadOnly = false
                };
                return true;
            }
        }

        // Usuwa zestaw etykiet
        public bool DeleteLabelSet(string name)
        {
            lock (labelSetsLock)
            {
                // The default set, keyed by the translated "labelset_none" text, and unknown names
                // are refused with false.
                if (name == GetText("labelset_none", "<none>") || !labelSets.ContainsKey(name))
                    return false;

                // Przywróć kolory obiektów przed usunięciem zestawu
                var elementLabels = labelSets[name].ElementLabels.Keys.ToList();
                // Elements are reset only when the deleted set is current, since otherwise they show
                // the current set's colors; each RemoveColorFromGuid call scans all objects, so the
                // work grows with assignments times objects.
                if (currentLabelSetName == name)
                {
                    foreach (string guid in elementLabels)
                    {
                        RemoveColorFromGuid(guid);
                    }
                }

                labelSets.Remove(name);

                // Jeśli usunięto aktualny zestaw, przełącz na <brak>
                if (currentLabelSetName == name)
                    currentLabelSetName = NONE_LABEL_SET_KEY;

                // Colors of whichever set is current afterwards are not reapplied here; the next
                // GetCurrentLabelSet call resolves the fallback name to the default set.
                return true;
            }
        }

        // Przełącza na wybrany zestaw etykiet
        public void SwitchLabelSet(string name)
        {
            // Unknown names are ignored without a message. The repaint and the window update run
            // while labelSetsLock is held, and ApplyCurrentLabelSetColors re-enters that lock
            // through GetCurrentLabelSet, which the re-entrant lock allows.
            lock (labelSetsLock)
            {
                if (labelSets.ContainsKey(name))
                {
                    currentLabelSetName = name;
                    ApplyCurrentLabelSetColors();
                    // Visibility follows the new set too: a read-only set keeps no flags, so all
                    // objects are shown again, and any other set reapplies its own flags.
                    BIMVision.OBJECT_ID[] allObjects = labelSets[name].IsReadOnly ? api.GetAllObjects() : null;
                    if (allObjects?.Length > 0)
                    {
                        api.SetVisibleMany(allObjects, BIMVision.VisibleType.vis_visible);
                        api.Invalidate();
                    }
                    RefreshVisibility();
                    // UpdateButtonStates runs only when the window is open and not disposed, and
                    // any exception it throws is swallowed by SafeInvokeOnMainForm.
                    SafeInvokeOnMainForm(form => form.UpdateButtonStates());
                }
            }
        }

        // Zwraca nazwę aktualnego zestawu
        public string GetCurrentLabelSetName()
        {
            // Read without labelSetsLock; the name may still point at a set that
            // GetCurrentLabelSet will replace with the default one.
            return currentLabelSetName;
        }

        // ================================================================================
        // Funkcje operujące na etykietach
        // ================================================================================

        // Apply colors for current label set
        private void ApplyCurrentLabelSetColors()
        {
            // Repaints every object from the current set: a read-only set restores the host's
            // default colors, any other set first paints all objects white and then paints labeled
            // objects with their label color.
            try
            {
                LabelSet currentSet = GetCurrentLabelSet();

                BIMVision.OBJECT_ID[] allObjects = api.GetAllObjects();
                if (allObjects == null)
                    return;

                // The default set carries no labels, so it hands colors back to the host instead
                // of painting everything white.
                if (currentSet.IsReadOnly)
                {
                    // przywrócenie domyślnych kolorów
                    foreach (var objId in allObjects)
                        api.SetDefaultColor(objId);

                    // odświeżenie widoku
                    api.Invalidate();

                    return;
                }

                // set default color for all objects
                var defaultColor = new BIMVision.ColorRGB { r = 255, g = 255, b = 255 };
                // White base coat with the last argument true, then label colors with false; an
                // object whose assignment names a missing label, or whose GUID cannot be resolved,
                // stays white.
                foreach (var objId in allObjects)
                    api.SetColor(objId, defaultColor, true);

                // apply colors for labeled objects
                foreach (var kvp in currentSet.ElementLabels)
                {
                    string guid = kvp.Key;
                    string labelName = kvp.Value;

                    if (currentSet.Labels.ContainsKey(labelName))
                    {
                        // WinColor is the source of the RGB sent to the viewer; the
                        // LabelData.Color field is not read on this path.
                        Color labelColor = currentSet.Labels[labelName].WinColor;
                        BIMVision.ColorRGB rgb = new BIMVision.ColorRGB
                        {
                            r = labelColor.R,
                            g = labelColor.G,
                            b = labelColor.B
                        };

                        // znalezienie obiektu po GUID
                        BIMVision.OBJECT_ID? objId = GetObjectIdByGuid(guid);
                        if (objId.HasValue)
                        {
                            try
                            {
                                api.SetColor(objId.Value, rgb, false);
                            }
                            catch (Exception ex)
                            {
                                // Per-object failures are dropped so one bad object does not stop
                                // the rest of the repaint.
                                LogException(ex, "ApplyCurrentLabelSetColors.SetColor");
                            }
                        }
                    }
                }

                // odświeżenie widoku
                api.Invalidate();
            }
            catch (Exception ex)
            {
                // Failures outside the per-object loop, such as GetAllObjects throwing, are shown
                // to the user rather than logged.
                MessageBox.Show($"Błąd podczas aplikowania kolorów: {ex.Message}", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // ustawia kolor po GUID na domyślny
        private void RemoveColorFromGuid(string guid)
        {
            // Linear scan that does not use the GUID cache: object info is fetched one object at a
            // time until the first object with this GUID is found and painted white; later objects
            // sharing the GUID are left as they are, and no match changes nothing.
            try
            {
                var allObjects = api.GetAllObjects();
                if (allObjects == null) return;

                foreach (var objId in allObjects)
                {
                    try
                    {
                        var objInfo = api.GetObjectInfo2(new[] { objId });
                        if (objInfo != null && objInfo.Length > 0 && objInfo[0].global_id == guid)
                        {
                            var defaultColor = new BIMVision.ColorRGB { r = 255, g = 255, b = 255 };
                            api.SetColor(objId, defaultColor, true);
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "API_call");
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Function_call");
            }
        }

        // ================================================================================
        // Main Window & User Interface
        // ================================================================================

        // wywołanie okna zarządzania etykietami
        private void OnShowWindow()
        {
            // Keeps one window for the plugin's lifetime and builds a new one only after the old
            // one has been closed and disposed, so repeated clicks bring the same window forward
            // with its state intact.
            lock (mainFormLock)
            {
                if (mainForm == null || mainForm.IsDisposed)
                    mainForm = new ProgressForm(this, api, viewerHwnd);

                mainForm.Show();
                mainForm.BringToFront();
            }
        }

        // Bezpiecznie wykonuje akcję na mainForm tylko jeśli okno istnieje i nie jest zniszczone (przed zmianą kolorów z poziomu kafelka)
        private void SafeInvokeOnMainForm(Action<ProgressForm> action)
        {
            // Runs the action only on a live window and swallows any exception it throws, so a
            // failing window update cannot break the operation that asked for it.
            if (action == null)
                return;

            lock (mainFormLock)
            {
                if (mainForm != null && !mainForm.IsDisposed)
                {
                    try
                    {
                        action(mainForm);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        // ================================================================================
        // Pomocnicze metody
        // ================================================================================

        // Punkt obsługi wyjątków (odczytuje ślad stosu, nic nie zapisuje)
        private void LogException(Exception ex, string context)
        {
            // Every catch block in the class routes here and then carries on, so each exception
            // passed in is treated as handled and does not reach the caller.
            var stackTrace = ex.StackTrace;
        }

        // wykonuje odświeżenie cache GUID -> OBJECT_ID
        private void RebuildGuidCache()
        {
            // Clears and refills the cache from all objects under cacheLock; null or empty GUIDs
            // are skipped and, for a GUID shared by several objects, the first one in
            // GetAllObjects order wins. A null object list leaves the cache empty.
            if (api == null)
                return;

            lock (cacheLock)
            {
                guidToObjectIdCache.Clear();

                try
                {
                    BIMVision.OBJECT_ID[] allObjects = api.GetAllObjects();
                    if (allObjects == null)
                        return;

                    foreach (var objId in allObjects)
                    {
                        try
                        {
                            // pobieranie GUID obiektu
                            BIMVision.ApiWrapper.ObjectInfo2[] objInfo2 = api.GetObjectInfo2(new[] { objId });
                            if (objInfo2 != null && objInfo2.Length > 0)
                            {
                                string guid = objInfo2[0].global_id;
                                if (!string.IsNullOrEmpty(guid) && !guidToObjectIdCache.ContainsKey(guid))
                                {
                                    guidToObjectIdCache[guid] = objId;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogException(ex, "RebuildGuidCache.GetObjectInfo2");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex, "RebuildGuidCache");
                }
            }
        }

        // znajdowanie OBJECT_ID po GUID z użyciem cache
        private BIMVision.OBJECT_ID? GetObjectIdByGuid(string guid)
        {
            // Null or empty GUIDs, and calls made before OnLoad created the wrapper, return null
            // straight away.
            if (string.IsNullOrEmpty(guid) || api == null)
                return null;

            // Sprawdź cache
            lock (cacheLock)
            {
                // A cache hit returns without touching the viewer; the lock is released before the
                // scan below so other cache users are not blocked while it runs.
                if (guidToObjectIdCache.ContainsKey(guid))
                    return guidToObjectIdCache[guid];
            }

            // Jeśli nie ma w cache, przeszukaj wszystkie obiekty
            try
            {
                // On a miss every object is queried one at a time until the GUID matches; a hit is
                // added to the cache, but a miss is not remembered, so a GUID absent from the
                // model is searched in full on each call.
                BIMVision.OBJECT_ID[] allObjects = api.GetAllObjects();
                if (allObjects == null)
                    return null;

                foreach (var objId in allObjects)
                {
                    try
                    {
                        BIMVision.ApiWrapper.ObjectInfo2[] objInfo2 = api.GetObjectInfo2(new[] { objId });
                        if (objInfo2 != null && objInfo2.Length > 0 && objInfo2[0].global_id == guid)
                        {
                            // Znaleziono - dodaj do cache
                            lock (cacheLock)
                            {
                                guidToObjectIdCache[guid] = objId;
                            }
                            return objId;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "GetObjectIdByGuid.Search");
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "GetObjectIdByGuid");
            }

            // Null means no object in the current model carries this GUID or every lookup failed;
            // callers skip such assignments.
            return null;
        }

        #endregion

        #region Context Menu Callbacks

        // dodaje w context menu rozwijaną listę z etykietami
        private void OnContextMenu()
        {
            // Runs each time the right-click menu opens and rebuilds the label dropdown from the
            // current set; nothing is added when nothing is selected, when the set is read-only or
            // when it has no labels.
            try
            {
                // usunięcie poprzednich przycisków etykiet
                contextMenuButtons.Clear();

                // The ID list is cleared before any early return, so it only ever holds the
                // buttons made for the latest menu.
                if (api == null)
                    return;

                BIMVision.OBJECT_ID[] selected = api.GetSelected();

                if (selected == null || selected.Length == 0)
                    return;

                LabelSet currentSet = GetCurrentLabelSet();

                // nie pokazuj menu dla pustego zestawu
                if (currentSet.IsReadOnly)
                    return;

                // tworzenie rozwijanego przycisku przypisywania etykiet
                if (currentSet.Labels.Count > 0)
                {
                    // The dropdown itself does nothing when clicked and only its child buttons
                    // act; it belongs to the hidden group and reaches the menu through
                    // AddContextButton.
                    int comboBtnId = api.CreateDropdownButton(contextMenuGroup, () => { });
                    api.SetButtonText(comboBtnId, currentSet.Name, $"Przypisz etykietę z zestawu '{currentSet.Name}'");
                    contextMenuButtons.Add(comboBtnId);
                    api.AddContextButton(comboBtnId);

                    // Labels are listed sorted by name; the name is copied into a local that the
                    // click handler captures, so each button assigns its own label.
                    foreach (LabelData label in currentSet.Labels.Values.OrderBy(l => l.Name))
                    {
                        string labelName = label.Name;
                        // The handler reads the selection and the current set again when clicked,
                        // not the ones seen when the menu was built.
                        int labelBtnId = api.CreateButton(contextMenuGroup, () => AssignLabelToSelectedObjects(labelName));
                        api.SetButtonText(labelBtnId, labelName, $"Przypisz etykietę '{labelName}' do zaznaczonych obiektów");
                        contextMenuButtons.Add(labelBtnId);
                        api.AddButton(comboBtnId, labelBtnId);
                    }
                }
            }
            catch (Exception)
            {
                // pomijanie błędów
            }
        }

        // przypisuje etykietę do zaznaczonych obiektów
        private void AssignLabelToSelectedObjects(string labelName)
        {
            // Menu path for assigning a label: it checks that the label still exists, applies the
            // unregistered cap, then overwrites any label the selected elements had in this set,
            // colors them and refreshes counts, visibility and the window.
            try
            {
                if (api == null)
                    return;

                BIMVision.OBJECT_ID[] selected = api.GetSelected();
                if (selected == null || selected.Length == 0)
                    return;

                LabelSet currentSet = GetCurrentLabelSet();
                // The label may have been removed, or the set switched, since the menu was built;
                // in that case nothing happens and no message is shown.
                if (!currentSet.Labels.ContainsKey(labelName))
                    return;

                // weryfikacja limitu elementów dla wersji demo
                if (!IsRegistered)
                {
                    // wykrywanie ile nowych elementów chcą być ozanczone
                    int newElementsCount = 0;
                    // Counts only selected elements not yet in this set, so relabeling elements
                    // that already carry a label never counts toward the cap.
                    foreach (var objId in selected)
                    {
                        try
                        {
                            BIMVision.ApiWrapper.ObjectInfo2[] objInfo2 = api.GetObjectInfo2(new[] { objId });
                            if (objInfo2 != null && objInfo2.Length > 0)
                            {
                                string guid = objInfo2[0].global_id;
                                // spawdzenie czy GUID istnieje, a jak nie to nie jest oznaczony i jest nowym
                                if (!currentSet.ElementLabels.ContainsKey(guid))
                                    newElementsCount++;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogException(ex, "API_call");
                        }
                    }

                    int currentlyLabeled = currentSet.ElementLabels.Count;
                    // The cap allows reaching exactly 50: e.g. 45 labeled plus 5 new passes, while
                    // 45 plus 6 is refused and no selected element is changed.
                    if (currentlyLabeled + newElementsCount > 50)
                    {
                        MessageBox.Show(
                            string.Format(
                                GetText("demo_msg_max_labeled_elements", "Wersja demonstracyjna ogranicza liczbę oznaczonych elementów do {0}.\n\nObecnie: {1}, próba dodania: {2}\n\nAby oznaczać więcej elementów, zakup pełną wersję wtyczki SmartLabel."),
                                50, currentlyLabeled, newElementsCount),
                            GetText("demo_msg_title", "Wersja demonstracyjna"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                        return;
                    }
                }

                Color labelColor = currentSet.Labels[labelName].WinColor;
                var rgb = new BIMVision.ColorRGB
                {
                    r = labelColor.R,
                    g = labelColor.G,
                    b = labelColor.B
                };

                // przypisanie etykiety i koloru dla każdego obiektu
                foreach (var objId in selected)
                {
                    try
                    {
                        // pobieranie GUID z OBJECT_ID
                        BIMVision.ApiWrapper.ObjectInfo2[] objInfo2 = api.GetObjectInfo2(new[] { objId });
                        if (objInfo2 != null && objInfo2.Length > 0)
                        {
                            // An element holds one label per set, so assigning here replaces any
                            // label it had in the current set.
                            string guid = objInfo2[0].global_id;

                            // przypisanie etykiety
                            currentSet.ElementLabels[guid] = labelName;

                            // przypisanie koloru
                            api.SetColor(objId, rgb, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "API_call");
                    }
                }

                // przeliczenie etykiet i aktualizacja statystyk
                UpdateLabelCounts();
                // Runs after the recount so newly labeled elements immediately take their label's
                // visibility, e.g. they disappear if that label is currently hidden.
                RefreshVisibility();

                // odświeżenie interfejsu
                if (mainForm != null && !mainForm.IsDisposed)
                    mainForm.RefreshLabels();
            }
            catch (Exception)
            {
                // Error assigning label
            }
        }

        // aktualizuje widoczność wszystkich obiektów
        private void RefreshVisibility()
        {
            // Sets each object's visibility from the current set: labeled objects follow their
            // label's IsVisible, unlabeled ones follow UnlabeledVisible, and labeled objects whose
            // label no longer exists are left unchanged; read-only sets are skipped entirely.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
                return;

            BIMVision.OBJECT_ID[] allObjects = api.GetAllObjects();
            if (allObjects == null)
                return;

            // ustawianie widoczności na podsdtawie etykiet
            HashSet<string> labeledGuids = new HashSet<string>(currentSet.ElementLabels.Keys);

            // Object info is fetched one object per call here, unlike SetUnlabeledVisibility which
            // fetches all of it in one request.
            foreach (var objId in allObjects)
            {
                try
                {
                    BIMVision.ApiWrapper.ObjectInfo2[] objInfo2 = api.GetObjectInfo2(new[] { objId });
                    if (objInfo2 == null || objInfo2.Length == 0)
                        continue;

                    string guid = objInfo2[0].global_id;

                    if (labeledGuids.Contains(guid))
                    {
                        // ustawienie etykietowanego elementu na widoczność z etykiety
                        string labelName = currentSet.ElementLabels[guid];
                        if (currentSet.Labels.ContainsKey(labelName))
                        {
                            BIMVision.VisibleType visibility = currentSet.Labels[labelName].IsVisible ? BIMVision.VisibleType.vis_visible : BIMVision.VisibleType.vis_invisible;
                            api.SetVisible(objId, visibility);
                        }
                    }
                    else
                    {
                        // ustawienie nieetykietowanemu elementowi na własne wartości
                        BIMVision.VisibleType visibility = currentSet.UnlabeledVisible ? BIMVision.VisibleType.vis_visible : BIMVision.VisibleType.vis_invisible;
                        api.SetVisible(objId, visibility);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one object skips only that object; the redraw still happens.
                    LogException(ex, "API_operation");
                }
            }

            // odświeżenie widoku
            api.Invalidate();
        }

        // liczenie etykiet w zestawie
        public void UpdateLabelCounts()
        {
            // Recomputes label counts, parameter sums and UnlabeledCount for the current set only;
            // other sets keep their last values until they become current and this runs again.
            LabelSet currentSet = GetCurrentLabelSet();

            // reset liczników w aktualnie wybranym zestawie
            foreach (LabelData labelData in currentSet.Labels.Values)
            {
                // Counters are reset first so the totals below are full recounts rather than
                // increments on old values.
                labelData.Count = 0;
                // reset sum parametrów
                foreach (var paramName in labelData.ParameterSums.Keys.ToList())
                    labelData.ParameterSums[paramName] = 0.0;
            }

            BIMVision.OBJECT_ID[] allObjects = api.GetAllObjects();
            if (allObjects == null)
                return;

            // Starting point for UnlabeledCount; if GetAllObjects returned null the method has
            // already stopped with every count zeroed and UnlabeledCount unchanged.
            int unlabeledCount = allObjects.Length;

            // zliczenie przypisanych etykiet
            foreach (var kvp in currentSet.ElementLabels)
            {
                string guid = kvp.Key;
                string labelName = kvp.Value;

                // Assignments whose label no longer exists are not counted toward any label.
                if (currentSet.Labels.ContainsKey(labelName))
                {
                    currentSet.Labels[labelName].Count++;

                    // obliczenie sum parametrów jeśli są wybrane
                    BIMVision.OBJECT_ID? objId = GetObjectIdByGuid(guid);
                    // Sums need an object ID, so an assignment whose GUID cannot be resolved adds
                    // to Count but to no sum.
                    if (objId.HasValue)
                    {
                        try
                        {
                            foreach (string paramName in SelectedSumParameters)
                            {
                                // Sum keys are added for any newly selected parameter; keys of
                                // parameters no longer selected stay in the dictionary at zero.
                                if (!currentSet.Labels[labelName].ParameterSums.ContainsKey(paramName))
                                    currentSet.Labels[labelName].ParameterSums[paramName] = 0.0;

                                // Missing or non-numeric values come back as 0.0 and add nothing;
                                // e.g. two elements with Area 12.5 and no Area give that label an
                                // Area sum of 12.5.
                                double value = GetNumericParameterValue(objId.Value, paramName);
                                currentSet.Labels[labelName].ParameterSums[paramName] += value;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception skips the remaining parameters of this element only;
                            // the other elements are still summed.
                            LogException(ex, "UpdateLabelCounts.SumParameters");
                            // pominięcie błędu
                        }
                    }
                }
            }

            // zliczanie nieetykietowanych jeśli nie <brak>
            if (!currentSet.IsReadOnly)
            {
                int labeledCount = currentSet.ElementLabels.Count;
                // Subtracts every assignment, including ones naming missing labels or GUIDs absent
                // from the model; e.g. 200 objects and 30 assignments give 170.
                currentSet.UnlabeledCount = unlabeledCount - labeledCount;
            }
            else
            {
                currentSet.UnlabeledCount = 0;
            }
        }

        /// <summary>
        /// Returns the first property named paramName, across all property sets, whose value is a
        /// double or a string that parses as a number in invariant culture, a decimal comma read as
        /// a point; a matching property of another type or with unparsable text is passed over and
        /// the search continues. Anything else, including errors, yields 0.0.
        /// </summary>
        public double GetNumericParameterValue(BIMVision.OBJECT_ID objId, string paramName)
        {
            try
            {
                var psets = api.GetPropertySets(objId);
                if (psets == null) return 0.0;

                // Property sets are addressed by index in GetProperties, so the returned array is
                // used only for its length.
                for (uint i = 0; i < psets.Length; i++)
                {
                    var props = api.GetProperties(objId, i);
                    if (props == null) continue;

                    foreach (var prop in props)
                    {
                        if (prop.name == paramName)
                        {
                            if (prop.value_type == BIMVision.ValueType.vt_double)
                                return prop.value.value_num;
                            if (prop.value_type == BIMVision.ValueType.vt_string && TryParseNumber(prop.value.value_str, out double parsed))
                                return parsed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Function_call");
            }
            return 0.0;
        }

        /// <summary>
        /// Counts objects meeting every condition of the rule, stopping at the first failing
        /// condition per object; a null rule or one with no conditions counts 0. Existing labels
        /// and the rule's target label play no part in the count.
        /// </summary>
        public int CountRuleMatches(AssignmentRule rule)
        {
            if (rule == null || rule.Conditions.Count == 0)
                return 0;

            BIMVision.OBJECT_ID[] allObjects = api.GetAllObjects();
            if (allObjects == null)
                return 0;

            int matchCount = 0;

            foreach (var objId in allObjects)
            {
                try
                {
                    bool allConditionsMet = true;

                    foreach (var condition in rule.Conditions)
                    {
                        string objectValue = GetParameterValue(objId, condition.ParameterName);
                        if (!EvaluateRule(objectValue, condition.Operator, condition.Value))
                        {
                            allConditionsMet = false;
                            break;
                        }
                    }

                    if (allConditionsMet)
                        matchCount++;
                }
                catch (Exception ex)
                {
                    // An exception on one object leaves that object uncounted; the rest are still
                    // checked.
                    LogException(ex, "API_operation");
                }
            }

            return matchCount;
        }

        // Zwraca listę unikalnych wartości parametru ze wszystkich obiektów
        public List<string> GetUniqueParameterValues(string parameterName)
        {
            // Values come from GetParameterValue as text, so numbers appear in invariant form;
            // empty results are dropped, duplicates are compared case-sensitively, and the
            // returned list is sorted.
            HashSet<string> uniqueValues = new HashSet<string>();

            BIMVision.OBJECT_ID[] allObjects = api.GetAllObjects();
            if (allObjects == null)
                return new List<string>();

            foreach (var objId in allObjects)
            {
                try
                {
                    string value = GetParameterValue(objId, parameterName);
                    if (!string.IsNullOrEmpty(value))
                        uniqueValues.Add(value);
                }
                catch (Exception ex)
                {
                    LogException(ex, "API_operation");
                }
            }

            return uniqueValues.OrderBy(v => v).ToList();
        }

        public List<string> GetAvailableNumericParameters()
        {
            // Returns the four bracketed object fields first, in fixed order, followed by the
            // sorted distinct names of double or string properties found on a sample of objects.
            var numericParams = new List<string>();

            // Zawsze dodawaj specjalne parametry obiektu
            numericParams.Add("[IFC Entity]");
            numericParams.Add("[Object Type]");
            numericParams.Add("[Name]");
            numericParams.Add("[Description]");

            HashSet<string> paramNames = new HashSet<string>();

            try
            {
                BIMVision.OBJECT_ID[] allObjects = api.GetAllObjects();
                if (allObjects == null)
                    return numericParams;

                // Analiza próbki do 100 obiektów
                int sampleSize = Math.Min(100, allObjects.Length);
                // Only the first 100 objects in GetAllObjects order are inspected; e.g. with 250
                // objects, a property found only on objects 101 to 250 is not offered.
                for (int idx = 0; idx < sampleSize; idx++)
                {
                    var objId = allObjects[idx];
                    try
                    {
                        var psets = api.GetPropertySets(objId);
                        if (psets == null) continue;

                        for (uint i = 0; i < psets.Length; i++)
                        {
                            var props = api.GetProperties(objId, i);
                            if (props == null) continue;

                            foreach (var prop in props)
                            {
                                try
                                {
                                    // Akceptuj tylko liczbowe typy (double) i tekstowe (string)
                                    if (prop.value_type == BIMVision.ValueType.vt_double ||
                                        prop.value_type == BIMVision.ValueType.vt_string)
                                    {
                                        paramNames.Add(prop.name);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogException(ex, "API_call");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "API_call");
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Function_call");
            }

            // Dodaj wszystkie unikatowe parametry na końcu
            numericParams.AddRange(paramNames.OrderBy(p => p));

            // On a null object list or any failure the bracketed names are still returned, so
            // callers always get at least four entries.
            return numericParams;
        }

        // przywraca kolor obiektów po zaznaczeniu z poziomu innego interfejsu
        public void RestoreColorsAfterSelection()
        {
            // Repaints in two passes: pointing currentLabelSetName at NONE_LABEL_SET_KEY makes
            // GetCurrentLabelSet resolve to the read-only default set, so
            // ApplyCurrentLabelSetColors restores host defaults; the real name is then put back
            // and label colors are painted again. A read-only current set is left alone.
            LabelSet labelset = GetCurrentLabelSet();
            if (!labelset.IsReadOnly)
            {
                // Saved first because the fallback inside GetCurrentLabelSet may overwrite
                // currentLabelSetName during the first pass.
                string oldLabelSet = currentLabelSetName;
                currentLabelSetName = NONE_LABEL_SET_KEY;
                ApplyCurrentLabelSetColors();
                currentLabelSetName = oldLabelSet;
                ApplyCurrentLabelSetColors();
            }
        }

        #endregion

        #region Label Management Methods

        // zmienia widoczność etykiety
        public void ToggleLabelVisibility(string labelName)
        {
            // Flips the stored flag and pushes the new state to the label's objects; read-only
            // sets and unknown labels change nothing.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
                return;

            if (!currentSet.Labels.ContainsKey(labelName))
                return;

            LabelData label = currentSet.Labels[labelName];
            label.IsVisible = !label.IsVisible;

            // ustawienie widoczności dla obiektów z tą etykietą
            SetLabelVisibility(labelName, label.IsVisible);
        }

        // ustawienie [in]widoczności etykiety
        public void SetLabelVisibility(string labelName, bool visible)
        {
            // Applies visibility to one label's objects in a single SetVisibleMany call; it does
            // not change the label's IsVisible flag, which every caller sets itself.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
                return;

            if (!currentSet.Labels.ContainsKey(labelName))
                return;

            // znalezienie wszystkich GUID z tą etykietą
            List<string> guidsToUpdate = currentSet.ElementLabels
                .Where(kvp => kvp.Value == labelName)
                .Select(kvp => kvp.Key)
                .ToList();

            // A label with no assignments makes no viewer call and no redraw.
            if (guidsToUpdate.Count == 0)
                return;

            // konwersja GUID na listę OBJECT_ID
            List<BIMVision.OBJECT_ID> objIdsToUpdate = new List<BIMVision.OBJECT_ID>();
            foreach (string guid in guidsToUpdate)
            {
                // GUIDs that resolve to no object in the current model are skipped.
                BIMVision.OBJECT_ID? objId = GetObjectIdByGuid(guid);
                if (objId.HasValue)
                    objIdsToUpdate.Add(objId.Value);
            }

            // ustawianie widoczności dla obiektów
            if (objIdsToUpdate.Count > 0)
            {
                try
                {
                    BIMVision.VisibleType visibility = visible ? BIMVision.VisibleType.vis_visible : BIMVision.VisibleType.vis_invisible;
                    api.SetVisibleMany(objIdsToUpdate.ToArray(), visibility);
                    api.Invalidate();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Błąd zmiany widoczności: {ex.Message}", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        // pokazuje tylko wybrane etykiety, pozostałe ukrywa
        public void ShowOnlySelectedLabels(List<string> labelNames)
        {
            // Hides every label, then shows those listed; names not in the set are ignored and
            // unlabeled objects keep their current visibility. A listed label is hidden and shown
            // again, one viewer call per label in each pass.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
                return;

            // Ukryj wszystkie etykiety w aktualnym zestawie
            foreach (LabelData label in currentSet.Labels.Values)
            {
                label.IsVisible = false;
                SetLabelVisibility(label.Name, false);
            }

            // pokaż tylko zaznaczone
            foreach (string labelName in labelNames)
            {
                if (currentSet.Labels.ContainsKey(labelName))
                {
                    currentSet.Labels[labelName].IsVisible = true;
                    SetLabelVisibility(labelName, true);
                }
            }
        }

        // ukryj zaznaczone etykiety
        public void HideSelectedLabels(List<string> labelNames)
        {
            // Only listed labels that exist are hidden; the other labels and unlabeled objects
            // keep their state.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
                return;

            foreach (string labelName in labelNames)
            {
                if (currentSet.Labels.ContainsKey(labelName))
                {
                    currentSet.Labels[labelName].IsVisible = false;
                    SetLabelVisibility(labelName, false);
                }
            }
        }

        // ustawia widoczość wszystkich etykiet
        public void ShowAllLabels()
        {
            // Shows labeled objects only; unlabeled objects and UnlabeledVisible are untouched,
            // unlike ShowAllElements.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
                return;

            foreach (LabelData label in currentSet.Labels.Values)
            {
                label.IsVisible = true;
                SetLabelVisibility(label.Name, true);
            }
        }

        // ustawia widocznoć wszystkich obiektów
        public void ShowAllElements()
        {
            // Sets every label flag and UnlabeledVisible to true so the stored state matches the
            // single call that shows all objects; elements whose label is missing from the set are
            // shown too.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
                return;

            foreach (LabelData label in currentSet.Labels.Values)
            {
                label.IsVisible = true;
            }
            currentSet.UnlabeledVisible = true;

            BIMVision.OBJECT_ID[] objectIds = api.GetAllObjects();
            if (objectIds?.Length > 0)
            {
                api.SetVisibleMany(objectIds, BIMVision.VisibleType.vis_visible);
                api.Invalidate();
            }
        }

        // ukrywa wszystkie obiekty
        public void HideAllElements()
        {
            // Mirror of ShowAllElements: the stored flags are cleared first, so a later
            // RefreshVisibility keeps everything hidden.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
                return;

            foreach (LabelData label in currentSet.Labels.Values)
            {
                label.IsVisible = false;
            }
            currentSet.UnlabeledVisible = false;

            BIMVision.OBJECT_ID[] objectIds = api.GetAllObjects();
            if (objectIds?.Length > 0)
            {
                api.SetVisibleMany(objectIds, BIMVision.VisibleType.vis_invisible);
                api.Invalidate();
            }
        }

        // ustawia widoczność obiektów bez etykiet
        public void ToggleUnlabeledVisibility()
        {
            // Flips the stored flag, then reapplies it through SetUnlabeledVisibility, which reads
            // only its argument.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
                return;

            currentSet.UnlabeledVisible = !currentSet.UnlabeledVisible;
            SetUnlabeledVisibility(currentSet.UnlabeledVisible);
        }

        // ustawienie widoczności dla nieetykietowanych obiektów
        public void SetUnlabeledVisibility(bool visible)
        {
            // Applies visible to unlabeled objects and reapplies each label's own flag to labeled
            // objects, grouped by label so each group is one SetVisibleMany call. The passed value
            // is not stored in the set.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
                return;

            BIMVision.OBJECT_ID[] allObjects = api.GetAllObjects();
            if (allObjects == null || allObjects.Length == 0)
                return;

            HashSet<string> labeledGuids = new HashSet<string>(currentSet.ElementLabels.Keys);
            List<BIMVision.OBJECT_ID> toUpdateUnlabeled = new List<BIMVision.OBJECT_ID>();
            Dictionary<string, List<BIMVision.OBJECT_ID>> labelGroups = new Dictionary<string, List<BIMVision.OBJECT_ID>>();

            // One bulk info call; results are taken to line up with allObjects by index, and the
            // loop stops at the shorter of the two arrays.
            BIMVision.ApiWrapper.ObjectInfo2[] objInfo2s = api.GetObjectInfo2(allObjects);

            if (objInfo2s == null || objInfo2s.Length == 0)
                return;

            for (int i = 0; i < objInfo2s.Length && i < allObjects.Length; i++)
            {
                try
                {
                    var objInfo = objInfo2s[i];
                    BIMVision.OBJECT_ID objId = allObjects[i];
                    string guid = objInfo.global_id;

                    // Objects without a GUID are left out of both groups, so their visibility is
                    // not touched.
                    if (string.IsNullOrEmpty(guid))
                        continue;

                    if (labeledGuids.Contains(guid))
                    {
                        string labelName = currentSet.ElementLabels[guid];
                        if (!labelGroups.ContainsKey(labelName))
                            labelGroups[labelName] = new List<BIMVision.OBJECT_ID>();
                        labelGroups[labelName].Add(objId);
                    }
                    else
                    {
                        toUpdateUnlabeled.Add(objId);
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex, "SetUnlabeledVisibility.ClassifyElements");
                }
            }

            try
            {
                // ustawienie widczności dla nieetykietowanych obiektów
                if (toUpdateUnlabeled.Count > 0)
                {
                    BIMVision.VisibleType unlabeledVisibility = visible ? BIMVision.VisibleType.vis_visible : BIMVision.VisibleType.vis_invisible;
                    api.SetVisibleMany(toUpdateUnlabeled.ToArray(), unlabeledVisibility);
                }

                // ustawienie widoczności dla etykietowanych obiektów z ich własnymi etykietami
                foreach (var kvp in labelGroups)
                {
                    string labelName = kvp.Key;
                    List<BIMVision.OBJECT_ID> objIds = kvp.Value;

                    // Labeled objects whose label no longer exists keep their current visibility.
                    if (currentSet.Labels.ContainsKey(labelName))
                    {
                        BIMVision.VisibleType labelVisibility = currentSet.Labels[labelName].IsVisible ? BIMVision.VisibleType.vis_visible : BIMVision.VisibleType.vis_invisible;
                        api.SetVisibleMany(objIds.ToArray(), labelVisibility);
                    }
                }

                api.Invalidate();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Błąd zmiany widoczności elementów bez etykiet: {ex.Message}", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // zaznacza wszystkie obiekty z daną etykietą, w tym z zastosowaniem wizualizacji etykiet
        // nie zaznacza innych obiektów czyli odwrotna selekcja jest nieaktywna
        public void SelectElementsWithLabel(string labelName)
        {
            // Selects and zooms to the objects carrying labelName. Each labeled GUID is matched by
            // scanning all objects, so the info calls grow with labeled elements times objects;
            // matched objects are given host default colors before the selection, and label colors
            // are painted back afterwards with the same two-pass switch as
            // RestoreColorsAfterSelection.
            LabelSet currentSet = GetCurrentLabelSet();

            List<BIMVision.OBJECT_ID> objectsToSelect = new List<BIMVision.OBJECT_ID>();

            // znalezienie wszystkich GUID z szukaną etykietą
            List<string> guids = currentSet.ElementLabels.Where(e => e.Value == labelName).Select(e => e.Key).ToList();

            if (guids.Count == 0)
                return;

            BIMVision.OBJECT_ID[] allObjects = api.GetAllObjects();
            if (allObjects == null)
                return;

            // przygotowanie listy OBJECT_ID
            string oldLabelSet = currentLabelSetName;

            foreach (string guid in guids)
            {
                foreach (var objId in allObjects)
                {
                    try
                    {
                        var objInfo = api.GetObjectInfo2(new[] { objId });
                        if (objInfo != null && objInfo.Length > 0 && objInfo[0].global_id == guid)
                        {
                            objectsToSelect.Add(objId);

                            // usuwanie koloru tymczasowo
                            api.SetDefaultColor(objId);

                            // Stops at the first object with this GUID, so each GUID adds at most
                            // one object to the selection.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "API_call");
                    }
                }
            }

            if (objectsToSelect.Count > 0)
            {
                try
                {
                    // użycie koloru zaznaczenia
                    api.UseSelectionColor(true);

                    // zaznaczenie i powiększnie na wszystkie obiekty
                    api.SelectMany(objectsToSelect.ToArray(), BIMVision.SelectType.select_without_openings);
                    // The object count is passed separately alongside the array.
                    api.ZoomToObjects(objectsToSelect.ToArray(), (uint)objectsToSelect.Count);

                    // przywrócenie kolorów
                    if (!currentSet.IsReadOnly)
                    {
                        currentLabelSetName = NONE_LABEL_SET_KEY;
                        ApplyCurrentLabelSetColors();
                        currentLabelSetName = oldLabelSet;
                        ApplyCurrentLabelSetColors();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Błąd zaznaczania elementów: {ex.Message}", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        // metoda dodawania etykiety
        public void AddLabel(string name, Color color)
        {
            // Creates a label in the current set, refusing read-only sets and existing names with
            // a message. WinColor and the viewer ColorRGB are both taken from the same Color, and
            // sums start at zero for each parameter currently selected; counts are not recomputed
            // here.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
            {
                MessageBox.Show("Nie można dodawać etykiet do zestawu <brak>. Utwórz nowy zestaw.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (currentSet.Labels.ContainsKey(name))
            {
                MessageBox.Show($"Etykieta o nazwie '{name}' już istnieje.", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            LabelData newLabel = new LabelData
            {
                Name = name,
                WinColor = color,
                Color = new BIMVision.ColorRGB { r = color.R, g = color.G, b = color.B },
                Count = 0,
                ParameterSums = new Dictionary<string, double>()
            };

            // inicjalizacja sum dla wybranych parametrów
            foreach (string param in SelectedSumParameters)
                newLabel.ParameterSums[param] = 0.0;

            currentSet.Labels[name] = newLabel;

            // odświeżenie interfejsu
            if (mainForm != null && !mainForm.IsDisposed)
            {
                mainForm.RefreshLabels();
            }
        }

        // usuwa etykietę
        public void RemoveLabel(string name)
        {
            // Deletes the label and every assignment to it in the current set, painting each of
            // those elements white with one full object scan per GUID. Counts and visibility are
            // not recomputed here; only the view and the window list are refreshed.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
            {
                MessageBox.Show("Nie można usuwać etykiet z zestawu <brak>.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (!currentSet.Labels.ContainsKey(name))
                return;

            // usunięcie etykiety z elementów
            var guidsToRemove = currentSet.ElementLabels.Where(e => e.Value == name).Select(e => e.Key).ToList();
            foreach (string guid in guidsToRemove)
            {
                currentSet.ElementLabels.Remove(guid);
                RemoveColorFromGuid(guid);
            }

            currentSet.Labels.Remove(name);

            // odświeżenie widoku
            try
            {
                api.Invalidate();
            }
            catch (Exception ex)
            {
                LogException(ex, "Function_call");
                // Continue
            }

            // odświeżenie interfejsu
            if (mainForm != null && !mainForm.IsDisposed)
            {
                mainForm.RefreshLabels();
            }
        }

        // zmiana etykiety dla zaznaczonych obiektów
        public void AssignLabelToSelection(string labelName)
        {
            // Window path for assigning a label to the viewer selection: the same unregistered cap
            // as the menu path applies, but GUIDs are fetched in one bulk call, empty GUIDs are
            // skipped and problems are reported with messages.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
            {
                MessageBox.Show("Nie można przypisywać etykiet w zestawie <brak>. Utwórz nowy zestaw.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            if (!currentSet.Labels.ContainsKey(labelName))
            {
                MessageBox.Show($"Etykieta '{labelName}' nie istnieje.", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            BIMVision.OBJECT_ID[] selected = api.GetSelected();
            if (selected == null || selected.Length == 0)
            {
                MessageBox.Show("Nie zaznaczono żadnych obiektów.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // weryfikacja limitu elementów dla wersji demo
            if (!IsRegistered)
            {
                int newElementsCount = 0;
                foreach (var objId in selected)
                {
                    try
                    {
                        BIMVision.ApiWrapper.ObjectInfo2[] objInfo2 = api.GetObjectInfo2(new[] { objId });
                        if (objInfo2 != null && objInfo2.Length > 0)
                        {
                            string guid = objInfo2[0].global_id;
                            if (!currentSet.ElementLabels.ContainsKey(guid))
                                newElementsCount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "API_call");
                    }
                }

                int currentlyLabeled = currentSet.ElementLabels.Count;
                // Refused when the total would pass 50; e.g. 48 labeled and 3 new selected
                // elements are refused with nothing assigned.
                if (currentlyLabeled + newElementsCount > 50)
                {
                    MessageBox.Show(
                        string.Format(
                            GetText("demo_msg_max_labeled_elements", "Wersja demonstracyjna ogranicza liczbę oznaczonych elementów do {0}.\n\nObecnie: {1}, próba dodania: {2}\n\nAby oznaczać więcej elementów, zakup pełną wersję wtyczki SmartLabel."),
                            50, currentlyLabeled, newElementsCount),
                        GetText("demo_msg_title", "Wersja demonstracyjna"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    return;
                }
            }

            try
            {
                Color labelColor = currentSet.Labels[labelName].WinColor;
                var rgb = new BIMVision.ColorRGB
                {
                    r = labelColor.R,
                    g = labelColor.G,
                    b = labelColor.B
                };

                // Bulk GetObjectInfo2 call
                BIMVision.ApiWrapper.ObjectInfo2[] objInfo2List = api.GetObjectInfo2(selected);
                if (objInfo2List != null && objInfo2List.Length > 0)
                {
                    // Bulk results are matched to the selection by index, up to the shorter of the
                    // two arrays.
                    for (int i = 0; i < objInfo2List.Length && i < selected.Length; i++)
                    {
                        try
                        {
                            string guid = objInfo2List[i].global_id;
                            if (!string.IsNullOrEmpty(guid))
                            {
                                // Overwrites any earlier label the element had in this set.
                                currentSet.ElementLabels[guid] = labelName;
                                api.SetColor(selected[i], rgb, false);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogException(ex, "AssignLabelToSelection.SetColor");
                            // pominięcie błędu
                        }
                    }
                }

                // odświeżenie widoku
                api.Invalidate();

                // odświeżenie statystyk i interfejsu
                UpdateLabelCounts();
                RefreshVisibility();

                if (mainForm != null && !mainForm.IsDisposed)
                    mainForm.RefreshLabels();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Błąd: {ex.Message}", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // usunięcie etykiety z zaznaczonych obiektów
        public void RemoveLabelFromSelection(string labelName)
        {
            // Removes labelName only from selected elements that carry exactly that label;
            // elements with other labels are untouched, and the message reports how many were
            // changed.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
            {
                MessageBox.Show("Nie można usuwać przypisań etykiet w zestawie <brak>.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            BIMVision.OBJECT_ID[] selected = api.GetSelected();
            if (selected == null || selected.Length == 0)
            {
                MessageBox.Show("Nie zaznaczono żadnych obiektów.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            try
            {
                int removedCount = 0;

                // kolejne pobieranie GUID dla każdego obiektu
                foreach (var objId in selected)
                {
                    try
                    {
                        BIMVision.ApiWrapper.ObjectInfo2[] objInfo2 = api.GetObjectInfo2(new[] { objId });
                        if (objInfo2 == null || objInfo2.Length == 0)
                            continue;

                        string guid = objInfo2[0].global_id;

                        // sprawdzenie czy ma przypisaną tę etykietę
                        if (currentSet.ElementLabels.ContainsKey(guid) &&
                            currentSet.ElementLabels[guid] == labelName)
                        {
                            // usunięcie przypisania etykiety
                            currentSet.ElementLabels.Remove(guid);

                            // przywrócenie koloru domyślnego
                            BIMVision.ColorRGB defaultColor = new BIMVision.ColorRGB { r = 255, g = 255, b = 255 };
                            api.SetColor(objId, defaultColor, true);

                            removedCount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogException(ex, "API_call");
                        // pomijanie błędów
                    }
                }

                // odświeżenie statystyk i interfejsu
                UpdateLabelCounts();
                RefreshVisibility();

                if (mainForm != null && !mainForm.IsDisposed)
                    mainForm.RefreshLabels();

                if (removedCount > 0)
                {
                    MessageBox.Show(
                        $"Usunięto etykietę '{labelName}' z {removedCount} elementów.",
                        "Sukces",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(
                        $"Żaden z zaznaczonych elementów nie miał etykiety '{labelName}'.",
                        "Informacja",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Błąd: {ex.Message}", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // usunięcie jakiejkolwiek etykiety z zaznaczonych obiektów
        public void RemoveAnyLabelFromSelection()
        {
            // Unassigns whatever label the selected elements have in the current set, using one
            // bulk info call matched by index; restored elements are painted white with the last
            // argument false, whereas RemoveLabelFromSelection passes true.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
            {
                MessageBox.Show("Nie można usuwać przypisań etykiet w zestawie <brak>.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            BIMVision.OBJECT_ID[] selected = api.GetSelected();
            if (selected == null || selected.Length == 0)
            {
                MessageBox.Show("Nie zaznaczono żadnych obiektów.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            try
            {
                int removedCount = 0;

                // Bulk GetObjectInfo2 call
                BIMVision.ApiWrapper.ObjectInfo2[] objInfo2List = api.GetObjectInfo2(selected);
                if (objInfo2List != null && objInfo2List.Length > 0)
                {
                    BIMVision.ColorRGB defaultColor = new BIMVision.ColorRGB { r = 255, g = 255, b = 255 };
                    for (int i = 0; i < objInfo2List.Length && i < selected.Length; i++)
                    {
                        try
                        {
                            string guid = objInfo2List[i].global_id;
                            if (!string.IsNullOrEmpty(guid) && currentSet.ElementLabels.ContainsKey(guid))
                            {
                                // usuwanie przypisania etykiety
                                currentSet.ElementLabels.Remove(guid);

                                // przywrócenie koloru
                                api.SetColor(selected[i], defaultColor, false);

                                removedCount++;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogException(ex, "RemoveAnyLabelFromSelection.ProcessObject");
                            // pominięcie błędu
                        }
                    }
                }

                // odświeżenie widoku
                api.Invalidate();

                // odświeżenie statystyk
                UpdateLabelCounts();
                RefreshVisibility();

                if (mainForm != null && !mainForm.IsDisposed)
                    mainForm.RefreshLabels();

                if (removedCount > 0)
                {
                    MessageBox.Show(
                        string.Format(GetText("msg_detach_success", "Usunięto etykiety z {0} elementów."), removedCount),
                        GetText("msg_success", "Sukces"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(
                        GetText("msg_no_labels_to_remove", "Żaden z zaznaczonych elementów nie miał przypisanej etykiety."),
                        GetText("msg_info", "Informacja"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Błąd: {ex.Message}", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Quotes a CSV field holding a comma or a quote and doubles its quotes; e.g. Doors, "A"
        // becomes "Doors, ""A""", while other values are written as they are.
        internal static string CsvField(string value)
        {
            return value.IndexOfAny(new[] { ',', '"' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        // Splits a CSV line at the commas outside quoted fields, undoing CsvField; a quote counts
        // only at the start of a field, so unquoted names with a quote inside still read as before.
        internal static string[] SplitCsvLine(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    field.Append(line[++i]);
                else if (quoted && c == '"')
                    quoted = false;
                else if (!quoted && c == '"' && field.Length == 0)
                    quoted = true;
                else if (!quoted && c == ',')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append(c);
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }

        // Export etykiet i przypisań do pliku CSV (wszystkie zestawy poza <brak>)
        public void ExportToCSV(string filePath)
        {
            // Writes every non-read-only set as a block: a LABELSET marker, the sum-parameter list
            // under "# Columns", the labels as Name,R,G,B and the assignments as GUID,Label,
            // closed by an END LABELSET marker. ImportFromCSV recognizes these markers and
            // headers. Fields are joined with commas, and label names holding a comma or a quote
            // are quoted by CsvField.
            try
            {
                // Sprawdź rejestrację
                bool isDemo = !IsRegistered;

                // Statystyki dla wiadomości o ograniczeniach
                int totalLabels = 0;
                int exportedLabels = 0;
                int totalAssignments = 0;
                int exportedAssignments = 0;

                // Generator losowy
                System.Random random = new System.Random();

                // The file is overwritten, not appended, and written as UTF-8; an error part way
                // through is shown as a message and can leave a partly written file.
                using (StreamWriter writer = new StreamWriter(filePath, false, System.Text.Encoding.UTF8))
                {
                    // Eksport wszystkich zestawów etykiet (z wyjątkiem <brak>)
                    foreach (var kvp in labelSets)
                    {
                        LabelSet labelSet = kvp.Value;

                        // Pomijaj zestaw <brak>
                        if (labelSet.IsReadOnly)
                            continue;

                        // Eksportuj zestaw z markerami
                        writer.WriteLine($"### LABELSET: {labelSet.Name}");
                        writer.WriteLine();

                        // Write columns (parameter names for label sums)
                        writer.WriteLine("# Columns");
                        // The same SelectedSumParameters list is written into every block, since
                        // the sum parameters are global rather than per set.
                        writer.WriteLine(string.Join(",", SelectedSumParameters));
                        writer.WriteLine();

                        // Write labels
                        writer.WriteLine("# Labels");
                        writer.WriteLine("Name,R,G,B");

                        var labelsToExport = labelSet.Labels.Values.ToList();
                        totalLabels += labelsToExport.Count;

                        // Ograniczenia demo dla labels: 50% losowo wybranych
                        if (isDemo && labelsToExport.Count > 1)
                        {
                            // Unregistered copies keep half the labels, rounded down but at least
                            // one, chosen at random; e.g. 7 labels keep 3, and a set with a single
                            // label keeps it.
                            int limitCount = Math.Max(1, labelsToExport.Count / 2);
                            labelsToExport = labelsToExport.OrderBy(x => random.Next()).Take(limitCount).ToList();
                        }

                        var exportedLabelNames = new HashSet<string>();
                        foreach (LabelData label in labelsToExport)
                        {
                            writer.WriteLine($"{CsvField(label.Name)},{label.WinColor.R},{label.WinColor.G},{label.WinColor.B}");
                            exportedLabelNames.Add(label.Name);
                            exportedLabels++;
                        }
                        writer.WriteLine();

                        // Write assignments
                        writer.WriteLine("# Assignments");
                        writer.WriteLine("GUID,Label");

                        // Pogrupuj przypisania według etykiet dla ograniczeń demo
                        var assignmentsByLabel = labelSet.ElementLabels
                            .GroupBy(a => a.Value)
                            .ToDictionary(g => g.Key, g => g.ToList());

                        // Assignments are written only for exported label names, so in every mode
                        // an assignment whose label is absent from the set is left out of the
                        // file.
                        foreach (string labelName in exportedLabelNames)
                        {
                            if (!assignmentsByLabel.ContainsKey(labelName))
                                continue;

                            var assignments = assignmentsByLabel[labelName];
                            // The total shown in the demo message counts only assignments of
                            // exported labels, not every assignment in the set.
                            totalAssignments += assignments.Count;

                            // Ograniczenia demo: 50% przypisań losowo dla każdej widocznej etykiety
                            if (isDemo && assignments.Count > 1)
                            {
                                // Same halving per label; e.g. 5 assignments keep 2, and a label
                                // with one assignment keeps it.
                                int limitCount = Math.Max(1, assignments.Count / 2);
                                assignments = assignments.OrderBy(x => random.Next()).Take(limitCount).ToList();
                            }

                            foreach (var assignment in assignments)
                            {
                                writer.WriteLine($"{assignment.Key},{CsvField(assignment.Value)}");
                                exportedAssignments++;
                            }
                        }

                        writer.WriteLine();
                        writer.WriteLine("### END LABELSET");
                        writer.WriteLine();
                    }
                }

                // Ostrzeżenie demo
                if (isDemo)
                {
                    MessageBox.Show(
                        string.Format(GetText("demo_msg_export_limited", "Wersja demonstracyjna: wyeksportowano {0} z {1} etykiet oraz {2} z {3} przypisań (średnio połowa danych).\n\nAby eksportować wszystkie dane, zakup pełną wersję wtyczki SmartLabel."),
                            exportedLabels, totalLabels, exportedAssignments, totalAssignments),
                        GetText("demo_msg_title", "Wersja demonstracyjna"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
                else
                {
                    MessageBox.Show(GetText("msg_export_success", "Dane zostały wyeksportowane pomyślnie."),
                        GetText("msg_success", "Sukces"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Błąd eksportu: {ex.Message}", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Import etykiet i przypisań z pliku CSV (importuje wszystkie zestawy)
        public void ImportFromCSV(string filePath)
        {
            // Parses the whole file into a list of set blocks first and applies them afterwards,
            // so a parse error such as an R value of 256 aborts with a message before any set
            // changes. Existing sets are merged, not replaced: new labels are added, existing ones
            // keep their color, and assignments overwrite by GUID.
            try
            {
                string[] lines = File.ReadAllLines(filePath, System.Text.Encoding.UTF8);
                bool inLabelsSection = false;
                bool inAssignmentsSection = false;
                bool inColumnsSection = false;
                string currentSetName = null;
                Dictionary<string, LabelData> currentLabels = null;
                Dictionary<string, string> currentAssignments = null;
                List<string> currentColumns = null;

                // Sprawdź rejestrację dla ograniczeń demo
                bool isDemo = !IsRegistered;

                // Parsuj wszystkie zestawy
                List<Tuple<string, Dictionary<string, LabelData>, Dictionary<string, string>, List<string>>> setsToImport = new List<Tuple<string, Dictionary<string, LabelData>, Dictionary<string, string>, List<string>>>();

                // Line-by-line state machine: markers and headers in English or Polish switch the
                // section flags, and each data line is read according to whichever flag is on.
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i].Trim();

                    // Szukaj markera zestawu
                    if (line.StartsWith("### LABELSET:") || line.StartsWith("### ZESTAW:"))
                    {
                        // Zapisz poprzedni zestaw jeśli istnieje
                        if (currentSetName != null && currentLabels != null)
                        {
                            // A block is saved when the next set marker appears or after the last
                            // line; copies are stored so the next block starts with fresh
                            // collections.
                            setsToImport.Add(new Tuple<string, Dictionary<string, LabelData>, Dictionary<string, string>, List<string>>(
                                currentSetName,
                                new Dictionary<string, LabelData>(currentLabels),
                                new Dictionary<string, string>(currentAssignments ?? new Dictionary<string, string>()),
                                new List<string>(currentColumns ?? new List<string>())));
                        }

                        // Rozpocznij nowy zestaw
                        string markerPrefix = line.StartsWith("### LABELSET:") ? "### LABELSET:" : "### ZESTAW:";
                        // The text after the marker, trimmed, is the set name; e.g. "### LABELSET:
                        // Fire zones" gives "Fire zones".
                        currentSetName = line.Substring(markerPrefix.Length).Trim();
                        currentLabels = new Dictionary<string, LabelData>();
                        currentAssignments = new Dictionary<string, string>();
                        currentColumns = new List<string>();
                        inColumnsSection = false;
                        inLabelsSection = false;
                        inAssignmentsSection = false;
                    }
                    else if (line.StartsWith("# Columns") || line.StartsWith("# Kolumny"))
                    {
                        inColumnsSection = true;
                        inLabelsSection = false;
                        inAssignmentsSection = false;
                    }
                    else if (line.StartsWith("# Labels") || line.StartsWith("# Etykiety") ||
                             line == "Name,R,G,B" || line == "Nazwa,R,G,B")
                    {
                        // The bare Name,R,G,B header also opens the label section, so a file
                        // without the "# Labels" line still parses.
                        inLabelsSection = true;
                        inAssignmentsSection = false;
                        inColumnsSection = false;
                    }
                    else if (line.StartsWith("### END LABELSET") || line.StartsWith("### KONIEC ZESTAWU"))
                    {
                        // END markers only close the sections; the block itself is saved at the
                        // next marker or at the end of the file.
                        inLabelsSection = false;
                        inAssignmentsSection = false;
                        inColumnsSection = false;
                    }
                    else if (line.StartsWith("# Assignments") || line.StartsWith("# Przypisania") ||
                             line == "GUID,Label" || line == "GUID,Etykieta")
                    {
                        inLabelsSection = false;
                        inAssignmentsSection = true;
                        inColumnsSection = false;
                    }
                    else if (!string.IsNullOrWhiteSpace(line) && !line.StartsWith("#"))
                    {
                        // Parsuj kolumny
                        if (inColumnsSection && currentColumns != null)
                        {
                            // Kolumny oddzielone przecinkiem
                            string[] columnNames = line.Split(',');
                            foreach (string colName in columnNames)
                            {
                                string trimmedCol = colName.Trim();
                                if (!string.IsNullOrWhiteSpace(trimmedCol))
                                    currentColumns.Add(trimmedCol);
                            }
                            // Only the first data line after "# Columns" is read as the column
                            // list; later lines fall through to whichever section is open.
                            inColumnsSection = false; // Kolumny są tylko raz, po nagłówku
                            continue;
                        }

                        // Parsuj etykiety
                        if (inLabelsSection && currentSetName != null && currentLabels != null)
                        {
                            string[] parts = SplitCsvLine(line);
                            // Lines with fewer than four fields are ignored, and fields past the
                            // fourth are ignored too.
                            if (parts.Length >= 4)
                            {
                                string name = parts[0].Trim();
                                // byte.Parse throws on a non-number or a value outside 0 to 255,
                                // which aborts the whole import.
                                byte r = byte.Parse(parts[1].Trim());
                                byte g = byte.Parse(parts[2].Trim());
                                byte b = byte.Parse(parts[3].Trim());

                                Color color = Color.FromArgb(r, g, b);

                                // Dodaj tylko jeśli etykieta nie istnieje
                                if (!currentLabels.ContainsKey(name))
                                {
                                    // When a name repeats within a block, the first row's color is
                                    // kept.
                                    LabelData label = new LabelData
                                    {
                                        Name = name,
                                        WinColor = color,
                                        Color = new BIMVision.ColorRGB { r = r, g = g, b = b },
                                        Count = 0,
                                        ParameterSums = new Dictionary<string, double>()
                                    };

                                    // Kolumny zostaną załadowane z sekcji # Columns (globalne dla całego eksportu)
                                    currentLabels[name] = label;
                                }
                            }
                        }

                        // Parsuj przypisania
                        if (inAssignmentsSection && currentSetName != null && currentAssignments != null)
                        {
                            // Data rows seen before the first set marker are dropped, because no
                            // block is open to receive them.
                            string[] parts = SplitCsvLine(line);
                            if (parts.Length >= 2)
                            {
                                string guid = parts[0].Trim();
                                string labelName = parts[1].Trim();
                                // A GUID repeated within a block keeps its last label; label names
                                // are not checked against the block's labels.
                                currentAssignments[guid] = labelName;
                            }
                        }
                    }
                }

                // Zapisz ostatni zestaw
                if (currentSetName != null && currentLabels != null)
                {
                    setsToImport.Add(new Tuple<string, Dictionary<string, LabelData>, Dictionary<string, string>, List<string>>(
                        currentSetName,
                        new Dictionary<string, LabelData>(currentLabels),
                        new Dictionary<string, string>(currentAssignments ?? new Dictionary<string, string>()),
                        new List<string>(currentColumns ?? new List<string>())));
                }

                // Statystyki przed ograniczeniami demo
                int totalSetsInFile = setsToImport.Count;
                // Totals are taken before the demo cut so the final message can compare imported
                // and available amounts.
                int totalLabelsInFile = setsToImport.Sum(s => s.Item2.Count);

                // Ograniczenia demo
                if (isDemo && setsToImport.Count > 0)
                {
                    string defaultSetName = GetText("labelset_none", "<none>");
                    // Counts the user sets already loaded; the default set is excluded by its
                    // translated name.
                    int existingSetsCount = labelSets.Keys.Count(name => name != defaultSetName);
                    // Unregistered copies may hold two user sets; e.g. one existing set leaves one
                    // slot, and with two or more no block is imported at all.
                    int availableSlots = 2 - existingSetsCount;

                    // Próba importu wszystkich zestawów w trybie demo
                    if (availableSlots <= 0)
                    {
                        // Brak miejsca na nowe zestawy
                        MessageBox.Show(
                            string.Format(
                                GetText("demo_msg_import_no_space", "W wersji demonstracyjnej posiadasz już maksymalną liczbę zestawów ({0}).\n\nAby importować szablon, usuń istniejące zestawy lub zakup pełną wersję wtyczki SmartLabel."),
                                2),
                            GetText("demo_msg_title", "Wersja demonstracyjna"),
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                        return;
                    }

                    // Zastosuj ograniczenia: losuj zestawy
                    System.Random random = new System.Random();
                    // Blocks are drawn at random up to the free slots, and a block whose set name
                    // already exists still uses a slot.
                    setsToImport = setsToImport.OrderBy(x => random.Next()).Take(availableSlots).ToList();

                    // W każdym zestawie: 5 losowych etykiet + przypisania tylko tych etykiet
                    var limitedSets = new List<Tuple<string, Dictionary<string, LabelData>, Dictionary<string, string>, List<string>>>();
                    foreach (var setData in setsToImport)
                    {
                        string setName = setData.Item1;
                        Dictionary<string, LabelData> labels = setData.Item2;
                        Dictionary<string, string> assignments = setData.Item3;
                        List<string> columns = setData.Item4;

                        // Wylosuj 5 etykiet
                        int labelsLimit = Math.Min(5, labels.Count);
                        // Up to five labels per block are kept at random, and below only
                        // assignments to those labels survive.
                        var randomLabelKeys = labels.Keys.OrderBy(x => random.Next()).Take(labelsLimit).ToList();

                        Dictionary<string, LabelData> limitedLabels = new Dictionary<string, LabelData>();
                        foreach (string key in randomLabelKeys)
                        {
                            limitedLabels[key] = labels[key];
                        }

                        // Rozdzielaj przypisania tylko dla wybranych etykiet
                        Dictionary<string, string> limitedAssignments = new Dictionary<string, string>();
                        foreach (var assignment in assignments)
                        {
                            if (limitedLabels.ContainsKey(assignment.Value))
                            {
                                limitedAssignments[assignment.Key] = assignment.Value;
                            }
                        }

                        limitedSets.Add(new Tuple<string, Dictionary<string, LabelData>, Dictionary<string, string>, List<string>>(
                            setName, limitedLabels, limitedAssignments, columns));
                    }
                    setsToImport = limitedSets;
                }

                // Importuj wszystkie zestawy
                int importedSetCount = 0;
                int importedLabelCount = 0;
                int importedAssignmentCount = 0;
                List<Tuple<string, int>> importedSetsInfo = new List<Tuple<string, int>>();

                foreach (var setData in setsToImport)
                {
                    string setName = setData.Item1;
                    Dictionary<string, LabelData> importedLabels = setData.Item2;
                    Dictionary<string, string> importedAssignmentsData = setData.Item3;
                    List<string> importedColumns = setData.Item4;

                    // Sprawdź czy zestaw już istnieje
                    bool setExists = labelSets.ContainsKey(setName);

                    if (!setExists)
                    {
                        // Utwórz nowy zestaw
                        labelSets[setName] = new LabelSet
                        {
                            Name = setName,
                            Labels = new Dictionary<string, LabelData>(),
                            ElementLabels = new Dictionary<string, string>(),
                            IsReadOnly = false
                        };
                    }

                    // Dodaj etykiety do zestawu
                    int labelsAdded = 0;
                    foreach (var import in importedLabels)
                    {
                        // Labels already in the set keep their existing color; only names not yet
                        // present are added.
                        if (!labelSets[setName].Labels.ContainsKey(import.Key))
                        {
                            // Sprawdzenie limit labels w demo
                            if (isDemo && labelSets[setName].Labels.Count >= 5)
                                break; // Przerwij dodawanie etykiet do tego zestawu

                            labelSets[setName].Labels[import.Key] = import.Value;
                            labelsAdded++;
                        }
                    }

                    // Przypisz elementy do etykiet
                    if (importedAssignmentsData != null)
                    {
                        foreach (var import in importedAssignmentsData)
                        {
                            // Assignments overwrite by GUID, including ones pointing to labels
                            // that were skipped above.
                            labelSets[setName].ElementLabels[import.Key] = import.Value;
                        }
                    }

                    // Zastosuj kolumny z pliku (parametry sum)
                    if (importedColumns != null && importedColumns.Count > 0)
                    {
                        foreach (string paramName in importedColumns)
                        {
                            // File columns are appended to the global sum list once each; existing
                            // entries stay and none are removed.
                            if (!string.IsNullOrWhiteSpace(paramName) && !SelectedSumParameters.Contains(paramName))
                            {
                                SelectedSumParameters.Add(paramName);
                            }
                        }
                    }

                    // Statystyki
                    if (!setExists || labelsAdded > 0)
                    {
                        // A set counts as imported if it is new or gained labels; the reported
                        // label number falls back to the block's label count when no labels were
                        // added.
                        importedSetCount++;
                        importedSetsInfo.Add(new Tuple<string, int>(setName, labelsAdded > 0 ? labelsAdded : importedLabels.Count));
                    }
                }

                // Odśwież kolory
                if (currentLabelSetName != null)
                {
                    // Only the current set is recolored, and only the objects it labels; unlabeled
                    // objects keep their previous color and visibility is not recomputed.
                    LabelSet currentSet = GetCurrentLabelSet();
                    foreach (var kvp in currentSet.ElementLabels)
                    {
                        string guid = kvp.Key;
                        string labelName = kvp.Value;

                        if (currentSet.Labels.ContainsKey(labelName))
                        {
                            BIMVision.OBJECT_ID? objId = GetObjectIdByGuid(guid);
                            if (objId.HasValue)
                            {
                                try
                                {
                                    Color labelColor = currentSet.Labels[labelName].WinColor;
                                    BIMVision.ColorRGB rgb = new BIMVision.ColorRGB
                                    {
                                        r = labelColor.R,
                                        g = labelColor.G,
                                        b = labelColor.B
                                    };
                                    api.SetColor(objId.Value, rgb, false);
                                    importedAssignmentCount++;
                                }
                                catch (Exception ex)
                                {
                                    LogException(ex, "ImportFromCSV.SetColor");
                                    // pominięcie błędu
                                }
                            }
                        }
                    }
                }

                // Zaktualizuj statystyki
                UpdateLabelCounts();

                // Odśwież widok
                try
                {
                    api.Invalidate();
                }
                catch (Exception ex)
                {
                    LogException(ex, "API_operation");
                    // pominięcie błędu
                }

                // Wiadomość o imporcie
                StringBuilder message = new StringBuilder();

                if (isDemo && setsToImport.Count > 0)
                {
                    message.AppendLine(string.Format(
                        GetText("demo_msg_template_import_limit", "Wersja demonstracyjna: zaimportowano {0} z {1} zestawów ({2} losowych etykiet).\n\nW pliku: {3} zestawów, {4} etykiet.\n\nAby importować wszystkie dane, zakup pełną wersję wtyczki SmartLabel."),
                        importedSetCount, totalSetsInFile, importedSetsInfo.Sum(d => d.Item2), totalSetsInFile, totalLabelsInFile));
                    message.AppendLine();
                }
                else
                {
                    message.AppendLine(string.Format(GetText("msg_imported_sets", "Zaimportowane zestawy etykiet: {0}"), importedSetCount));
                    message.AppendLine();
                }

                foreach (var info in importedSetsInfo)
                {
                    string setName = info.Item1;
                    int labelCount = info.Item2;
                    message.AppendLine(string.Format(GetText("msg_imported_set_detail", "{0} - {1} etykiet"), setName, labelCount));
                }

                MessageBox.Show(message.ToString(),
                    isDemo ? GetText("demo_msg_title", "Wersja demonstracyjna") : GetText("msg_success", "Sukces"),
                    MessageBoxButtons.OK,
                    isDemo ? MessageBoxIcon.Warning : MessageBoxIcon.Information);

                // Odśwież interfejs
                if (mainForm != null && !mainForm.IsDisposed)
                    mainForm.RefreshLabels();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Błąd importu: {ex.Message}\n\nStack trace: {ex.StackTrace}", "Błąd", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // stosuje automatyczne przypisania na bazie reguł
        public int ApplyRules(List<AssignmentRule> rules)
        {
            // Runs the rules over every object and returns how many previously unlabeled elements
            // received a label. For each object the first rule in list order whose target label
            // exists and whose conditions all hold wins; rules with no conditions are skipped, and
            // a match overwrites an existing label and recolors the object.
            LabelSet currentSet = GetCurrentLabelSet();
            if (currentSet.IsReadOnly)
            {
                MessageBox.Show("Nie można stosować reguł w zestawie <brak>. Utwórz nowy zestaw.", "Informacja", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return 0;
            }

            BIMVision.OBJECT_ID[] allObjects = api.GetAllObjects();
            if (allObjects == null || allObjects.Length == 0)
                return 0;

            int ruleAppliedCount = 0;
            int labelsCountBefore = currentSet.ElementLabels.Count;

            // bulk GetObjectInfo2 call
            BIMVision.ApiWrapper.ObjectInfo2[] objInfo2Array = api.GetObjectInfo2(allObjects);
            // One bulk info call whose results are matched to allObjects by index, up to the
            // shorter array.
            if (objInfo2Array == null || objInfo2Array.Length == 0)
                return 0;

            for (int i = 0; i < objInfo2Array.Length && i < allObjects.Length; i++)
            {
                try
                {
                    var objInfo2 = objInfo2Array[i];
                    BIMVision.OBJECT_ID objId = allObjects[i];
                    string guid = objInfo2.global_id;

                    if (string.IsNullOrEmpty(guid))
                        continue;

                    // sprawdzanie czy obiekt jest nowy i nie należy do grup etykietami
                    if (!IsRegistered && !currentSet.ElementLabels.ContainsKey(guid))
                    {
                        // The cap is checked before any rule is tried on an unlabeled element, so
                        // reaching 50 ends the whole run at the next unlabeled element even if no
                        // rule would match it; e.g. 48 labeled before and two new matches, then
                        // the run stops with a message.
                        int currentlyLabeled = labelsCountBefore + ruleAppliedCount;
                        if (currentlyLabeled >= 50)
                        {
                            // przerwanie automatycznego przypisania po osiągnięciu limitu
                            MessageBox.Show(
                                string.Format(
                                    GetText("demo_msg_auto_assign_limit", "Wersja demonstracyjna ogranicza liczbę oznaczonych elementów do {0}.\n\nAuto-przypisanie przerwane. Przypisano: {1} elementów.\n\nAby oznaczać więcej elementów, zakup pełną wersję wtyczki SmartLabel."),
                                    50, ruleAppliedCount),
                                GetText("demo_msg_title", "Wersja demonstracyjna"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            break;
                        }
                    }

                    // aplikowanie pierwszej pasującej reguły
                    foreach (var rule in rules)
                    {
                        // sprawdzenie czy reguła dotyczy dostępnej etykiety
                        if (!currentSet.Labels.ContainsKey(rule.TargetLabel))
                            continue;

                        // weryfikacja wszystkich warunków reguły
                        if (rule.Conditions.Count == 0)
                            continue;

                        bool allConditionsMet = true;

                        foreach (var condition in rule.Conditions)
                        {
                            string objectValue = GetParameterValue(objId, condition.ParameterName);
                            if (!EvaluateRule(objectValue, condition.Operator, condition.Value))
                            {
                                allConditionsMet = false;
                                break;
                            }
                        }

                        if (allConditionsMet)
                        {
                            bool isNew = !currentSet.ElementLabels.ContainsKey(guid);

                            // zastosowanie przypisania
                            currentSet.ElementLabels[guid] = rule.TargetLabel;

                            // przypisanie koloru
                            Color color = currentSet.Labels[rule.TargetLabel].WinColor;
                            BIMVision.ColorRGB rgb = new BIMVision.ColorRGB { r = color.R, g = color.G, b = color.B };
                            api.SetColor(objId, rgb, false);

                            // zliczaj tylko nowe przypisania
                            if (isNew)
                                ruleAppliedCount++;

                            // Stops after the first matching rule, so later rules in the list
                            // never override it within this run.
                            break; // reguła dopasowana jedną etykietę na obiekt
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex, "ApplyRules.ProcessObject");
                    // pominięcie błędu
                }
            }

            // odświeżenie widoku
            api.Invalidate();

            // przeliczenie statystyk i aktualizacja interfejsu
            UpdateLabelCounts();
            RefreshVisibility();

            if (mainForm != null && !mainForm.IsDisposed)
                mainForm.RefreshLabels();

            return ruleAppliedCount;
        }

        // pobiera wartość parametru z obiektu
        private string GetParameterValue(BIMVision.OBJECT_ID objId, string paramName)
        {
            // Returns a property as text for rule matching: the four bracketed names read the
            // object's own fields through GetObjectInfo, while any other name returns the first
            // property with that name whose value is a string or a double. Not found, other value
            // types and errors all give an empty string.
            try
            {
                // sprawdzenie czy to specjalny parametr obiektu
                if (paramName == "[IFC Entity]" || paramName == "[Object Type]" || paramName == "[Name]" || paramName == "[Description]")
                {
                    BIMVision.ApiWrapper.ObjectInfo[] objInfoArray = api.GetObjectInfo(new[] { objId });
                    if (objInfoArray != null && objInfoArray.Length > 0)
                    {
                        var objInfo = objInfoArray[0];
                        switch (paramName)
                        {
                            case "[IFC Entity]":
                                return objInfo.ifc_entity_name ?? "";
                            case "[Object Type]":
                                // The object type is returned as its ToString text, so rules
                                // compare against that text.
                                return objInfo.object_type.ToString();
                            case "[Name]":
                                return objInfo.name ?? "";
                            case "[Description]":
                                return objInfo.description ?? "";
                        }
                    }
                    return "";
                }

                // pobranie zwykłego parametru z PropertySets
                var psets = api.GetPropertySets(objId);
                if (psets == null)
                    return "";

                for (uint i = 0; i < psets.Length; i++)
                {
                    var props = api.GetProperties(objId, i);
                    if (props == null)
                        continue;

                    foreach (var prop in props)
                    {
                        if (prop.name == paramName)
                        {
                            if (prop.value_type == BIMVision.ValueType.vt_string)
                            {
                                return prop.value.value_str ?? "";
                            }
                            else if (prop.value_type == BIMVision.ValueType.vt_double)
                            {
                                // Invariant formatting gives "12.5" rather than "12,5", matching
                                // the invariant parse in EvaluateRule.
                                return prop.value.value_num.ToString(System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex, "Function_call");
            }

            return "";
        }

        // Parses a number in invariant culture with a decimal comma read as a point, so "12,5" is
        // 12.5 and not 125; thousands separators are not allowed, and null gives false.
        private static bool TryParseNumber(string text, out double value)
        {
            return double.TryParse(text?.Replace(',', '.'), System.Globalization.NumberStyles.Any & ~System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out value);
        }

        // sprawdza czy reguła jest spełniona
        private bool EvaluateRule(string paramValue, RuleOperator op, string ruleValue)
        {
            // An empty object value fails every operator, NotEquals included, so objects lacking
            // the parameter never match a rule.
            if (string.IsNullOrEmpty(paramValue))
                return false;

            switch (op)
            {
                case RuleOperator.Equals:
                    // Text operators ignore case; e.g. "WALL" Equals "wall" is true.
                    return paramValue.Equals(ruleValue, StringComparison.OrdinalIgnoreCase);

                case RuleOperator.NotEquals:
                    return !paramValue.Equals(ruleValue, StringComparison.OrdinalIgnoreCase);

                case RuleOperator.Contains:
                    return paramValue.IndexOf(ruleValue, StringComparison.OrdinalIgnoreCase) >= 0;

                case RuleOperator.StartsWith:
                    return paramValue.StartsWith(ruleValue, StringComparison.OrdinalIgnoreCase);

                case RuleOperator.EndsWith:
                    return paramValue.EndsWith(ruleValue, StringComparison.OrdinalIgnoreCase);

                case RuleOperator.GreaterThan:
                case RuleOperator.LessThan:
                case RuleOperator.GreaterOrEqual:
                // Comparisons need both sides to parse as numbers; e.g. "12.5" GreaterThan "10" is
                // true, while a non-numeric side makes every comparison false.
                case RuleOperator.LessOrEqual:
                    // Próba numerycznego porównania (używa InvariantCulture aby zapobiec problemom przecinek/kropka)
                    if (TryParseNumber(paramValue, out double paramNum) &&
                        TryParseNumber(ruleValue, out double ruleNum))
                    {
                        switch (op)
                        {
                            case RuleOperator.GreaterThan:
                                return paramNum > ruleNum;
                            case RuleOperator.LessThan:
                                return paramNum < ruleNum;
                            case RuleOperator.GreaterOrEqual:
                                return paramNum >= ruleNum;
                            case RuleOperator.LessOrEqual:
                                return paramNum <= ruleNum;
                        }
                    }
                    return false;

                default:
                    return false;
            }
        }

        #endregion

        /// <summary>
        /// Created once in OnLoad and null before that, which the null checks in OnModelLoad,
        /// GetObjectIdByGuid and the context menu paths rely on.
        /// </summary>
        private ApiWrapper api;
        /// <summary>
        /// Built lazily by OnShowWindow; several methods check that it is non-null and not disposed
        /// before calling RefreshLabels.
        /// </summary>
        private ProgressForm mainForm;
        /// <summary>
        /// ID of the toolbar button returned by CreateButton, used when setting its text and icons.
        /// </summary>
        int btnShowWindow;
        /// <summary>
        /// Viewer window handle received in OnLoad and passed to the window when it is created.
        /// </summary>
        IntPtr viewerHwnd;
        /// <summary>
        /// Set at the end of OnLoad and cleared by OnUnload, both under loadLock.
        /// </summary>
        private bool isLoaded = false;

        #region Cache and Lock
        // cache GUID -> OBJECT_ID
        private Dictionary<string, BIMVision.OBJECT_ID> guidToObjectIdCache = new Dictionary<string, BIMVision.OBJECT_ID>();
        /// <summary>
        /// Guards guidToObjectIdCache in RebuildGuidCache, GetObjectIdByGuid and OnUnload.
        /// </summary>
        private readonly object cacheLock = new object();
        /// <summary>
        /// Guards labelSets in the set-management methods; the label, visibility, export and import
        /// methods read and change sets without taking it.
        /// </summary>
        private readonly object labelSetsLock = new object();
        #endregion

        public override void OnCallLimit()
        {
        }

        // Plugin unload cleanup
        public override void OnUnload()
        {
            // Tears down under loadLock, nesting mainFormLock, labelSetsLock and cacheLock inside
            // it in turn; all label sets are dropped, and clearing isLoaded lets a later OnLoad
            // run its full setup again.
            lock (loadLock)
            {
                // Clean up context menu callbacks
                contextMenuButtons.Clear();

                // Close and dispose main form if open
                lock (mainFormLock)
                {
                    if (mainForm != null && !mainForm.IsDisposed)
                    {
                        try
                        {
                            // Close and then Dispose; errors are ignored so the remaining cleanup
                            // still runs.
                            mainForm.Close();
                            mainForm.Dispose();
                        }
                        catch (Exception)
                        {
                            // Ignore disposal errors
                        }
                        mainForm = null;
                    }
                }

                // Clear all label sets
                lock (labelSetsLock)
                {
                    if (labelSets != null)
                        labelSets.Clear();
                }

                // Clear GUID cache
                lock (cacheLock)
                {
                    if (guidToObjectIdCache != null)
                        guidToObjectIdCache.Clear();
                }

                isLoaded = false;
            }
        }

    }
}
