// What the menu scene file holds: StartMenuLogic and, beside it, StartMenuUIModule with one object
// per screen, each button, toggle and field wired to its handler.
using System.Linq;
using MusicRacer.Logic;
using MusicRacer.UI;
using UIUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Builds the menu scene object by object. Build reads LevelScenes.StatePrefabs,
    /// GameScenes.Cars and GameScenes.Characters, which GameScenes.Boot fills after it registers
    /// this builder, so Build has to run after Boot has finished those steps.
    /// </summary>
    public static class MenuScene
    {
        /// <summary>
        /// Makes a named child, keeping local values, and returns the component added to it.
        /// </summary>
        static T Child<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// The label text defaults to empty.
        /// </summary>
        static Text Label(Transform parent, string name, string text = "")
        {
            var label = Child<Text>(parent, name);
            label.text = text;
            return label;
        }

        /// <summary>
        /// Returns the ImageColorSetter, not the Image it sits beside.
        /// </summary>
        static ImageColorSetter Indicator(Transform parent, string name)
        {
            var image = Child<Image>(parent, name);
            return image.gameObject.AddComponent<ImageColorSetter>();
        }

        public static void Build()
        {
            new GameObject("SceneEntryPoint").AddComponent<SceneEntryPoint>();
            var logic = new GameObject("StartMenuLogic").AddComponent<StartMenuLogic>();
            var camera = new GameObject("MenuCamera").AddComponent<Camera>();
            // The menu UI module lives on the canvas object, which renders through the menu
            // camera.
            var canvas = new GameObject("StartMenuUI").AddComponent<Canvas>();
            canvas.worldCamera = camera;
            var module = canvas.gameObject.AddComponent<StartMenuUIModule>();
            var ui = canvas.transform;
            Wiring.Set(module, "startMenuLogic", logic);
            // Passes the level state prefabs that Register made, one for each level.
            Wiring.Set(module, "levelStatePrefabs", LevelScenes.StatePrefabs.Values.ToArray());

            // Track list
            var tracks = Child<SelectLocalTrackUI>(ui, "SelectLocalTrackUI");
            var row = EngineHost.MakePrefab("TrackListElem", go =>
            {
                // Each track row is 600×100, and the page view below is 500 tall, five times a
                // row's height.
                go.AddComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
                var elem = go.AddComponent<TrackListElem>();
                elem.button = go.AddComponent<Button>();
                elem.title = Label(go.transform, "title");
                elem.artist = Label(go.transform, "artist");
                elem.time = Label(go.transform, "time");
                elem.title_tr = elem.title.gameObject.AddComponent<RectTransform>();
                elem.artist_tr = elem.artist.gameObject.AddComponent<RectTransform>();
                elem.time_tr = elem.time.gameObject.AddComponent<RectTransform>();
                elem.favImg = Indicator(go.transform, "favourite");
                // Each row's "fav" button calls ToggleFav on its own element.
                Wiring.Button(go.transform, "Fav", elem, nameof(elem.ToggleFav), "fav");
            }).GetComponent<TrackListElem>();
            var pageView = Child<PageView>(tracks.transform, "PageView");
            pageView.gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(600, 500);
            Wiring.Button(tracks.transform, "PrevPage", pageView, nameof(pageView.MoveBack), "<");
            Wiring.Button(tracks.transform, "NextPage", pageView, nameof(pageView.MoveNext), ">");
            Wiring.Set(tracks, "uiModule", module);
            Wiring.Set(tracks, "trackListElem_prefab", row);
            Wiring.Set(tracks, "pageView", pageView);
            // Indicators that mark whether shuffle and the favourites filter are on.
            Wiring.Set(tracks, "shuffleImage", Indicator(tracks.transform, "shuffled"));
            Wiring.Set(tracks, "favImage", Indicator(tracks.transform, "favourites"));
            Wiring.Button(tracks.transform, "Shuffle", tracks, nameof(tracks.ShuffleToggle));
            Wiring.Button(tracks.transform, "Favourites", tracks, nameof(tracks.FavToggle));
            Wiring.Set(tracks, "searchField", Child<InputField>(tracks.transform, "Search"));
            // The field takes the label's GameObject, not the Text.
            Wiring.Set(tracks, "emptyLabel", Label(tracks.transform, "emptyLabel", "No music found").gameObject);

            // File browser
            var browser = Child<BrowseLocalTrackUI>(ui, "BrowseLocalTrackUI");
            var item = EngineHost.MakePrefab("TrackBrowserItem", go =>
            {
                var browserItem = go.AddComponent<TrackBrowserItem>();
                Wiring.Set(browserItem, "title", go.AddComponent<Text>());
                // The item's click is a persistent listener to OnSelect, like one saved in a scene
                // file.
                EngineHost.AddPersistentListener(go.AddComponent<Button>().onClick, browserItem, nameof(browserItem.OnSelect));
            }).GetComponent<TrackBrowserItem>();
            Wiring.Set(browser, "uiModule", module);
            Wiring.Set(browser, "item_prefab", item);
            Wiring.Set(browser, "content", Child<RectTransform>(browser.transform, "Content").transform);
            Wiring.Set(browser, "scrollView", Child<ScrollRect>(browser.transform, "ScrollView"));
            Wiring.Set(browser, "pathLabel", Label(browser.transform, "pathLabel"));
            // The ".." button calls MoveUp on the browser.
            Wiring.Button(browser.transform, "Up", browser, nameof(browser.MoveUp), "..");

            // Mode
            var mode = Child<SelectModeUI>(ui, "SelectModeUI");
            Wiring.Set(mode, "uiModule", module);
            // One button per mode, each passing its own string to SelectMode, for example
            // "LevelMode_Hard".
            foreach (var name in new[] { "Standard", "Free", "Cinematic", "Hard" })
                Wiring.Button(mode.transform, name, mode, nameof(mode.SelectMode), null, "LevelMode_" + name);

            // Car gallery
            var select = Child<SelectCharacterUI>(ui, "SelectCharacterUI");
            module.selectCharacterUI = select;
            var galleryGo = new GameObject("Gallery");
            galleryGo.transform.SetParent(select.transform, false);
            galleryGo.SetActive(false);
            var gallery = galleryGo.AddComponent<CharactersGallery>();
            var podium = Child<Rigidbody>(gallery.transform, "Podium");
            var drag = podium.gameObject.AddComponent<PodiumDrag>();
            // The podium's drag moves the podium's own Rigidbody, about the up axis.
            drag.Rigidbody = podium;
            drag.Axis = Vector3.up;
            gallery.podium = podium.transform;
            // Cars and Characters share order, because Boot builds Cars from Characters. Index 1
            // pairs the Car_Phantom prefab with its PriceItem costing 300.
            gallery.items = GameScenes.Cars.Select((car, i) =>
            {
                var galleryItem = new CharacterGalleryItem();
                Wiring.Set(galleryItem, "character_prefab", car);
                Wiring.Set(galleryItem, "priceItem", GameScenes.Characters[i]);
                return galleryItem;
            }).ToList();
            // The gallery gets the Prev and Next button objects themselves.
            Wiring.Set(gallery, "prevButton", Wiring.Button(select.transform, "Prev", gallery, nameof(gallery.MoveBack), "<").gameObject);
            Wiring.Set(gallery, "nextButton", Wiring.Button(select.transform, "Next", gallery, nameof(gallery.MoveNext), ">").gameObject);
            galleryGo.SetActive(true);
            Wiring.Set(select, "uiModule", module);
            Wiring.Set(select, "characterGallery", gallery);
            Wiring.Set(select, "characterNameLabel", Label(select.transform, "characterNameLabel"));
            var buy = Wiring.Button(select.transform, "Buy", select, nameof(select.BuyCurrentCharacter));
            // The cost label sits inside the buy button.
            Wiring.Set(select, "costLabel", Label(buy.transform, "costLabel"));
            Wiring.Set(select, "buyButton", buy.gameObject);
            Wiring.Set(select, "selectButton", Wiring.Button(select.transform, "Select", select, nameof(select.SelectCurrentCharacter)).gameObject);

            // Colours
            var colors = Child<SelectColorUI>(ui, "SelectColorUI");
            Wiring.Set(colors, "uiModule", module);
            // The field names come from the part: "body" gives bodyLabel and bodyAnchorTarget,
            // "disks" gives disksLabel and disksAnchorTarget. The picker field is named
            // diskColorPicker, which is why the conditional below sets it.
            foreach (var part in new[] { "body", "disks" })
            {
                var label = Child<ColoredPartLabel>(colors.transform, part + "Label");
                var scaler = label.gameObject.AddComponent<TransformScaler>();
                scaler.max = Vector3.one;
                // Each label has a scaler with a maximum scale of one and a lerp speed of 10.
                scaler.lerpSpeed = 10f;
                Wiring.Set(label, "arrow", Child<RectTransform>(label.transform, "arrow").transform);
                Wiring.Set(colors, part + "Label", label);
                Wiring.Set(colors, part + "AnchorTarget", Child<RectTransform>(colors.transform, part + "Anchor").transform);
                var picker = Child<ColorPickerSimple>(colors.transform, part + "Picker");
                var panel = new GameObject("panel");
                panel.transform.SetParent(picker.transform, false);
                // Each swatch calls Pick with its hex string, for example "FF0000" for Red. The
                // swatch panel starts hidden.
                foreach (var swatch in new[] { ("Red", "FF0000"), ("Green", "00FF00"), ("Blue", "0000FF"), ("White", "FFFFFF") })
                    Wiring.Button(panel.transform, swatch.Item1, picker, nameof(picker.Pick), null, swatch.Item2);
                panel.SetActive(false);
                Wiring.Set(picker, "panel", panel);
                Wiring.Set(colors, part == "body" ? "bodyColorPicker" : "diskColorPicker", picker);
            }
            // These buttons call the colour UI's label toggle and its body and disk picker
            // methods.
            Wiring.Button(colors.transform, "Colors", colors, nameof(colors.ToggleLabels));
            Wiring.Button(colors.transform, "BodyColor", colors, nameof(colors.ShowPickerForBody));
            Wiring.Button(colors.transform, "DisksColor", colors, nameof(colors.ShowPickerForDisks));

            BuildSettings(ui);

            var gdpr = Child<GDPRConsentUI>(ui, "GDPRConsentUI");
            var window = Child<CanvasGroup>(gdpr.transform, "ConsentWindow");
            // The consent window fades through a CanvasGroupASetter that drives its own
            // CanvasGroup.
            var fader = window.gameObject.AddComponent<CanvasGroupASetter>();
            Wiring.Set(fader, "group", window);
            Wiring.Set(gdpr, "window", fader);
            Label(window.transform, "question", "Allow personalised ads?");
            // Agree passes "1" to SetConsent and Disagree passes "0".
            Wiring.Button(window.transform, "Agree", gdpr, nameof(gdpr.SetConsent), null, "1");
            Wiring.Button(window.transform, "Disagree", gdpr, nameof(gdpr.SetConsent), null, "0");

            var achievements = Child<AchievementsUI>(ui, "AchievementsUI");
            // Each of these holders gets its button's GameObject.
            Wiring.Set(achievements, "button", Wiring.Button(achievements.transform, "Achievements", achievements, nameof(achievements.OnClick)).gameObject);
            var noAds = Child<NoAdsUI>(ui, "NoAdsUI");
            Wiring.Set(noAds, "button", Wiring.Button(noAds.transform, "NoAds", noAds, nameof(noAds.OnNoAdsClick), "No ads").gameObject);
            var freeCoins = Child<FreeCoinsUI>(ui, "FreeCoinsUI");
            Wiring.Set(freeCoins, "button", Wiring.Button(freeCoins.transform, "FreeCoins", freeCoins, nameof(freeCoins.OnButtonClick), "+100").gameObject);

            BuildVideoTracks(ui, module);

            var info = Child<InfoUI>(ui, "InfoUI");
            Wiring.Set(info, "coinsLabel", Label(info.transform, "coinsLabel"));
            var join = Child<JoinUsUI>(ui, "JoinUsUI");
            Wiring.Button(join.transform, "JoinUs", join, nameof(join.OnButtonClick), "Join us");
        }

        /// <summary>The video-site tracks: a search field, the popular and search pages of previews, and the loading window.</summary>
        static void BuildVideoTracks(Transform ui, StartMenuUIModule module)
        {
            var select = Child<SelectYouTubeTrackUI>(ui, "SelectYouTubeTrackUI");
            select.UIModule = module;
            // Preview prefab: a thumbnail, a title and a length label, with its click going to
            // OnSelect as a persistent listener.
            var preview = EngineHost.MakePrefab("YouTubeVideoPreview", go =>
            {
                var p = go.AddComponent<YouTubeVideoPreview>();
                p.Thumbnail = Child<Image>(go.transform, "Thumbnail");
                p.Title = Label(go.transform, "Title");
                p.Length = Label(go.transform, "Length");
                EngineHost.AddPersistentListener(go.AddComponent<Button>().onClick, p, nameof(p.OnSelect));
            }).GetComponent<YouTubeVideoPreview>();
            YouTubeData.YouTubeSearch Searcher(string name)
            {
                var browser = new GameObject(name + "Browser");
                browser.transform.SetParent(select.transform, false);
                browser.SetActive(false);
                var search = browser.AddComponent<YouTubeData.YouTubeSearch>();
                Wiring.Set(search, "browser", browser.AddComponent<WebViewObject>());
                browser.SetActive(true);
                return search;
            }
            var searchPage = Child<YouTubeSearchPage>(select.transform, "SearchPage");
            searchPage.Search = Searcher("Search");
            Wiring.Set(searchPage, "selectYouTubeTrackUI", select);
            Wiring.Set(searchPage, "content", Child<RectTransform>(searchPage.transform, "Content").transform);
            Wiring.Set(searchPage, "preview_prefab", preview);
            var popular = Child<YouTubePopularPage>(select.transform, "PopularPage");
            popular.Search = Searcher("Popular");
            Wiring.Set(popular, "selectYouTubeTrackUI", select);
            // The popular page knows the search page, and it starts hidden.
            Wiring.Set(popular, "searchPage", searchPage);
            Wiring.Set(popular, "content", Child<RectTransform>(popular.transform, "Content").transform);
            Wiring.Set(popular, "preview_prefab", preview);
            popular.gameObject.SetActive(false);
            Wiring.Set(select, "searchPage", searchPage);
            Wiring.Set(select, "popularPage", popular);
            var loading = Label(select.transform, "LoadingWindow", "Loading...").gameObject;
            // The loading window is a plain label, hidden until needed.
            loading.SetActive(false);
            Wiring.Set(select, "loadingWindow", loading);
            var field = Child<InputField>(select.transform, "VideoSearch");
            // Ending an edit in the search field calls SubmitSearchRequest.
            EngineHost.AddPersistentListener(field.onEndEdit, select, nameof(select.SubmitSearchRequest));
            Wiring.Button(select.transform, "Popular", select, nameof(select.ShowPopularPage));
        }

        /// <summary>The settings panel, opened and closed by its button, with one row per setting.</summary>
        static void BuildSettings(Transform ui)
        {
            var settings = Child<SettingsUI>(ui, "SettingsUI");
            var panel = Child<CanvasGroup>(settings.transform, "SettingsPanel");
            Wiring.Set(settings, "group", panel);
            // The settings panel's CanvasGroup fades at lerp speed 8. The Settings button toggles
            // the panel.
            Wiring.Set(settings, "lerpSpeed", 8f);
            Wiring.Button(settings.transform, "Settings", settings, nameof(settings.ToggleMenu));
            // Every row is a child of the panel and links back to SettingsUI.
            T Row<T>(string name) where T : SettingsElemUI
            {
                var row = Child<T>(panel.transform, name);
                Wiring.Set(row, "settingsUI", settings);
                return row;
            }
            // The dropdown options keep the order given, so for Quality, index 0 is "High" and
            // index 3 is "Minimal".
            void Choice<T>(string name, params string[] options) where T : SettingsElemUI
            {
                var row = Row<T>(name);
                var dropdown = Child<Dropdown>(row.transform, "dropdown");
                dropdown.options = options.Select(o => new Dropdown.OptionData(o)).ToList();
                dropdown.captionText = Label(dropdown.transform, "value");
                Wiring.Set(row, "dropdown", dropdown);
            }
            void Check<T>(string name) where T : SettingsElemUI
            {
                var row = Row<T>(name);
                Wiring.Set(row, "toggle", Child<Toggle>(row.transform, "toggle"));
            }
            void Steps<T>(string name) where T : SettingsElemUI
            {
                var row = Row<T>(name);
                Wiring.Set(row, "valueText", Label(row.transform, "value"));
                // Both buttons call ChangeValue by name: Less passes "-0.1" and More passes "0.1".
                Wiring.Button(row.transform, "Less", row, "ChangeValue", "-", "-0.1");
                Wiring.Button(row.transform, "More", row, "ChangeValue", "+", "0.1");
            }
            Choice<BloomUI>("Bloom", "High", "Low");
            Check<BlurUI>("Blur");
            Steps<CameraDistanceUI>("CameraDistance");
            Choice<CameraShakeUI>("CameraShake", "Very high", "High", "Medium", "Low");
            Choice<MusicRacer.UI.ControlUI>("Control", "Tilt", "Taps");
            Choice<LanguageUI>("Language", "English", "Russian");
            Check<PersonalizedAdsUI>("PersonalizedAds");
            Choice<QualityUI>("Quality", "High", "Medium", "Low", "Minimal");
            Steps<ResolutionScalingUI>("ResolutionScaling");
            Check<SnowUI>("Snow");
            Check<SoundEffectsUI>("SoundEffects");
            Check<VibrationUI>("Vibration");
            Choice<VsyncUI>("Vsync", "Every frame", "Every second frame");
            var cloud = Row<CloudSaveUI>("CloudSave");
            // The cloud save row has a loader spinner that fades through a CanvasGroupASetter,
            // plus a separate object that holds its Save and Load buttons.
            var spinner = Child<CanvasGroup>(cloud.transform, "loader").gameObject.AddComponent<CanvasGroupASetter>();
            Wiring.Set(cloud, "loaderSpinner", spinner);
            var cloudButtons = new GameObject("buttons");
            cloudButtons.transform.SetParent(cloud.transform, false);
            Wiring.Set(cloud, "buttons", cloudButtons);
            Wiring.Button(cloudButtons.transform, "Save", cloud, nameof(cloud.SaveToCloud));
            Wiring.Button(cloudButtons.transform, "Load", cloud, nameof(cloud.LoadFromCloud));
            // The panel is deactivated only after all its rows exist, so it starts hidden until
            // the Settings button toggles it.
            panel.gameObject.SetActive(false);
        }
    }
}
