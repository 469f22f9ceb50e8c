/*
 * Supplies the player-facing text for the level, attribute, rebirth, prestige, character-migration
 * and admin-assignment features in English, German, Russian and Chinese, using Jotunn's
 * localization support. Register is the single entry point: it fetches a CustomLocalization
 * object, fills one key-to-text dictionary per language, then hands each dictionary to
 * AddTranslation under a language name. The four tables share one key set, and the texts carry
 * indexed placeholders that callers fill with positional arguments, so every key and its
 * placeholder indices have to agree across all languages. No state is kept between calls; the
 * entries reach the localization only when Register runs.
 */
using System.Collections.Generic;
using Jotunn.Entities;
using Jotunn.Managers;

namespace SkillsReworked.Bootstrap
{
    /// <summary>
    /// Static class with no fields, existing only to host Register, so there is nothing to
    /// construct or hold on to. All of its data lives in local dictionaries that are built afresh
    /// on every call and handed over at the end. To add a language, add another dictionary with the
    /// same keys and placeholder indices, and add one more AddTranslation call after the existing
    /// four.
    /// </summary>
    internal static class LocalizationRegistrar
    {
        /// <summary>
        /// Builds all four tables first and only then registers them, in the order English, German,
        /// Russian, Chinese. Each dictionary uses a collection initializer, so every entry goes
        /// through Dictionary.Add. Repeating a key inside one table therefore throws an
        /// ArgumentException while the tables are being built, before any AddTranslation call is
        /// reached, and no language gets registered. The same key may appear once in each table. No
        /// value is formatted here, so every placeholder reaches the localization unchanged, ready
        /// for the callers that look the key up and supply arguments.
        /// </summary>
        public static void Register()
        {
            // The LocalizationManager singleton hands back the CustomLocalization object that the
            // four AddTranslation calls at the end of this method write into. It is fetched once
            // and reused for every language rather than looked up per table, so all four tables
            // are added to the same object.
            CustomLocalization localization = LocalizationManager.Instance.GetLocalization();

            // English reference table, grouped by feature under banner comments. The keys share a
            // prefix, then a feature word, then a purpose, for example the _name and _desc pairs
            // for str, dex, int and end. Placeholders are zero-based indices: with {0} = 3 and {1}
            // = 7, m2_sr_apply_dialog_text renders as "Spend 3 point(s) on your attributes?", a
            // line break, then "You currently have 7 available." Each \n escape becomes a real
            // line break in the displayed text. m2_sr_attr_slot_name and m2_sr_attr_custom_desc
            // each take a single {0}.
            Dictionary<string, string> english_en = new Dictionary<string, string>
            {
                // ── Menu labels ──────────────────────────────────────────────
                { "m2_sr_skill_name",      "Level"              },
                { "m2_sr_skill_desc",      "Increases your attribute points." },
                { "m2_sr_attr_str_name",   "Strength"           },
                { "m2_sr_attr_str_desc",   "Determines the level of all your Strength skills." },
                { "m2_sr_attr_dex_name",   "Dexterity"          },
                { "m2_sr_attr_dex_desc",   "Determines the level of all your Dexterity skills." },
                { "m2_sr_attr_int_name",   "Intelligence"       },
                { "m2_sr_attr_int_desc",   "Determines the level of all your Intelligence skills." },
                { "m2_sr_attr_end_name",   "Endurance"          },
                { "m2_sr_attr_end_desc",   "Determines the level of all your Endurance skills." },

                { "m2_sr_attr_slot_name",   "Attribute {0}" },
                { "m2_sr_attr_custom_desc", "Determines the level of all your {0} skills." },

                // ── Allocation dialog ────────────────────────────────────────
                { "m2_sr_no_points_allocated",   "You have not allocated any points." },
                { "m2_sr_apply_dialog_title",    "Apply allocated points?"            },
                { "m2_sr_apply_dialog_text",     "Spend {0} point(s) on your attributes?\nYou currently have {1} available." },

                // ── Rebirth ──────────────────────────────────────────────────
                { "m2_sr_rebirth_confirm_text",  "Do you really want to reset all attributes?\nThis cannot be undone." },
                { "m2_sr_rebirth_need_levels",   "You need at least {0} levels in 'Level' to perform a Rebirth." },
                { "m2_sr_rebirth_need_items",    "You need {0}x {1} to perform a Rebirth." },
                { "m2_sr_rebirth_cost_levels",   "Rebirth consumed {0} 'Level' skill levels." },
                { "m2_sr_rebirth_cost_items",    "Rebirth consumed {0}x {1}." },
                { "m2_sr_rebirth_done",          "All attributes have been reset (Rebirth)." },

                // ── Death penalty ────────────────────────────────────────────
                { "m2_sr_death_loss",            "You lost {0}% of a Level on death." },

                // ── Character migration ──────────────────────────────────────
                { "m2_sr_migration_vanilla_intro",  "SkillsReworked changes how your skills work.\nYour current skills are reset to 0 and converted into your new Level:" },
                { "m2_sr_migration_choice_intro",   "SkillsReworked changes how your skills work.\nYour current skills are reset to 0 and converted into a new Level — choose how:" },
                { "m2_sr_migration_legacy_intro",   "SkillsReworked 2.0 moves your character to the new attribute system.\nYour Level is kept:" },
                { "m2_sr_migration_level",          "Level {0}" },
                { "m2_sr_migration_method_note",    "Calculated from: {0}.\nOther conversions can be chosen in the config, section \"7 - Character Migration\":\nskill XP, highest skill or boss progress." },
                { "m2_sr_migration_name_xp",        "skill XP" },
                { "m2_sr_migration_name_highest",   "highest skill" },
                { "m2_sr_migration_name_boss",      "boss progress" },
                { "m2_sr_migration_body",           "Every Level gives you points for your attributes, which then determine your skill levels." },
                { "m2_sr_migration_legacy_body",    "Your spent skill points are refunded and all skills are reset to 0 — you spend the points again on your attributes, which then determine your skill levels." },
                { "m2_sr_migration_warning",        "This changes your character permanently and cannot be undone.\nIf you are unsure, log out and back up your character file first." },
                { "m2_sr_migration_confirm",        "Convert my character" },
                { "m2_sr_migration_legacy_confirm", "Migrate my character" },
                { "m2_sr_migration_logout",         "Log out" },
                { "m2_sr_migration_method_xp",      "Skill XP (recommended): Level {0}" },
                { "m2_sr_migration_method_highest", "Highest skill: Level {0}" },
                { "m2_sr_migration_method_boss",    "Boss progress: Level {0}" },
                { "m2_sr_migration_done",           "Character converted — you are Level {0}. Spend your points in the Skills window." },

                // ── Button labels ────────────────────────────────────────────
                { "m2_sr_btn_apply",             "Apply"    },
                { "m2_sr_btn_reset",             "Reset"    },
                { "m2_sr_btn_rebirth",           "Rebirth"  },
                { "m2_sr_btn_prestige",          "Prestige" },

                // ── Prestige ─────────────────────────────────────────────────
                { "m2_sr_prestige_need_level",   "You need at least Level {0} in 'Level' to prestige." },
                { "m2_sr_prestige_max_rank",     "You have already reached the maximum Prestige rank." },
                { "m2_sr_prestige_confirm_text", "Prestige to rank {0}?\nEvery {2} Levels you will get +{1} more attribute points." },
                { "m2_sr_prestige_done",         "Prestige {0} reached!" },
                { "m2_sr_prestige_rank",         "Prestige: {0}" },
                { "m2_sr_prestige_need_items",   "You need {0}x {1} to prestige." },
                { "m2_sr_prestige_cost_items",   "Prestige consumed {0}x {1}." },

                // ── Admin window ─────────────────────────────────────────────
                { "m2_sr_admin_no_attribute",      "No attribute" },
                { "m2_sr_admin_no_changes",        "You have not changed anything." },
                { "m2_sr_admin_discard",           "Discard" },
                { "m2_sr_admin_confirm_title",     "Apply this assignment for every player?" },
                { "m2_sr_admin_change_attribute",  "{0}: {1} → {2}" },
                { "m2_sr_admin_change_xp_on",      "{0}: grants Level XP" },
                { "m2_sr_admin_change_xp_off",     "{0}: no longer grants Level XP" },
                { "m2_sr_admin_more",              "… and {0} more" },
                { "m2_sr_admin_warning",           "Skills that newly join an attribute lose their current level for every player." },
                { "m2_sr_admin_applied",           "Assignment applied and sent to all players." },
                { "m2_sr_admin_nothing_changed",   "Nothing to change: the config already says so." },
                { "m2_sr_admin_not_admin",         "Only server admins can change the assignment." },
                { "m2_sr_admin_sync_failed",       "Could not send the assignment to the server — nothing was changed. See the log." },
                { "m2_sr_admin_unresolved",        "Not recognized: {0}" },
                { "m2_sr_admin_none",              "–" },
            };

            // German table, with the same keys in the same order as the English one but without
            // the group banners. The placeholder indices must match English exactly, not just in
            // count. m2_sr_prestige_confirm_text names {2} before {1} in both languages. With
            // arguments 4, 2 and 10 it reads as rank 4, then every 10 levels, then +2 more points,
            // the same as the English text. Nothing in this method compares the tables with each
            // other. A key left out here therefore raises no error and simply has no German entry
            // from this method.
            Dictionary<string, string> german_de = new Dictionary<string, string>
            {
                { "m2_sr_skill_name",      "Level"              },
                { "m2_sr_skill_desc",      "Erhöht deine verfügbaren Attributpunkte." },
                { "m2_sr_attr_str_name",   "Stärke"             },
                { "m2_sr_attr_str_desc",   "Bestimmt die Stufe all deiner Stärke-Fertigkeiten." },
                { "m2_sr_attr_dex_name",   "Geschicklichkeit"   },
                { "m2_sr_attr_dex_desc",   "Bestimmt die Stufe all deiner Geschicklichkeits-Fertigkeiten." },
                { "m2_sr_attr_int_name",   "Intelligenz"        },
                { "m2_sr_attr_int_desc",   "Bestimmt die Stufe all deiner Intelligenz-Fertigkeiten." },
                { "m2_sr_attr_end_name",   "Zähigkeit"          },
                { "m2_sr_attr_end_desc",   "Bestimmt die Stufe all deiner Zähigkeits-Fertigkeiten." },
                { "m2_sr_attr_slot_name",   "Attribut {0}" },
                { "m2_sr_attr_custom_desc", "Bestimmt die Stufe all deiner {0}-Fertigkeiten." },
                { "m2_sr_no_points_allocated",   "Du hast keine Punkte verteilt." },
                { "m2_sr_apply_dialog_title",    "Verteilte Punkte anwenden?" },
                { "m2_sr_apply_dialog_text",     "{0} Punkt(e) auf deine Attribute verteilen?\nDu hast aktuell {1} verfügbar." },
                { "m2_sr_rebirth_confirm_text",  "Möchtest du wirklich alle Attribute zurücksetzen?\nDies kann nicht rückgängig gemacht werden." },
                { "m2_sr_rebirth_need_levels",   "Du benötigst mindestens {0} Stufen in „Level“, um eine Wiedergeburt durchzuführen." },
                { "m2_sr_rebirth_need_items",    "Du benötigst {0}× {1}, um eine Wiedergeburt durchzuführen." },
                { "m2_sr_rebirth_cost_levels",   "Wiedergeburt hat {0} „Level“-Stufen verbraucht." },
                { "m2_sr_rebirth_cost_items",    "Wiedergeburt hat {0}× {1} verbraucht." },
                { "m2_sr_rebirth_done",          "Alle Attribute wurden zurückgesetzt (Wiedergeburt)." },
                { "m2_sr_death_loss",            "Du verlierst {0}% einer Stufe beim Tod." },
                { "m2_sr_migration_vanilla_intro",  "SkillsReworked verändert, wie deine Fertigkeiten funktionieren.\nDeine bisherigen Fertigkeiten werden auf 0 zurückgesetzt und in dein neues Level umgerechnet:" },
                { "m2_sr_migration_choice_intro",   "SkillsReworked verändert, wie deine Fertigkeiten funktionieren.\nDeine bisherigen Fertigkeiten werden auf 0 zurückgesetzt und in ein neues Level umgerechnet — wähle, wie:" },
                { "m2_sr_migration_legacy_intro",   "SkillsReworked 2.0 stellt deinen Charakter auf das neue Attribut-System um.\nDein Level bleibt erhalten:" },
                { "m2_sr_migration_level",          "Level {0}" },
                { "m2_sr_migration_method_note",    "Berechnet über: {0}.\nAndere Umrechnungen lassen sich in der Config unter „7 - Character Migration“ wählen:\nFertigkeits-XP, höchste Fertigkeit oder Boss-Fortschritt." },
                { "m2_sr_migration_name_xp",        "Fertigkeits-XP" },
                { "m2_sr_migration_name_highest",   "höchste Fertigkeit" },
                { "m2_sr_migration_name_boss",      "Boss-Fortschritt" },
                { "m2_sr_migration_body",           "Jedes Level gibt dir Punkte für deine Attribute, die dann die Stufe deiner Fertigkeiten bestimmen." },
                { "m2_sr_migration_legacy_body",    "Deine ausgegebenen Fertigkeitspunkte bekommst du zurück, alle Fertigkeiten werden auf 0 zurückgesetzt — du verteilst die Punkte neu auf deine Attribute, die dann die Stufe deiner Fertigkeiten bestimmen." },
                { "m2_sr_migration_warning",        "Das verändert deinen Charakter dauerhaft und lässt sich nicht rückgängig machen.\nWenn du unsicher bist, logge dich aus und sichere vorher deine Charakterdatei." },
                { "m2_sr_migration_confirm",        "Charakter umrechnen" },
                { "m2_sr_migration_legacy_confirm", "Charakter umstellen" },
                { "m2_sr_migration_logout",         "Ausloggen" },
                { "m2_sr_migration_method_xp",      "Fertigkeits-XP (empfohlen): Level {0}" },
                { "m2_sr_migration_method_highest", "Höchste Fertigkeit: Level {0}" },
                { "m2_sr_migration_method_boss",    "Boss-Fortschritt: Level {0}" },
                { "m2_sr_migration_done",           "Charakter umgestellt — du bist Level {0}. Verteile deine Punkte im Fertigkeiten-Fenster." },
                { "m2_sr_btn_apply",             "Übernehmen" },
                { "m2_sr_btn_reset",             "Zurücksetzen" },
                { "m2_sr_btn_rebirth",           "Wiedergeburt" },
                { "m2_sr_btn_prestige",          "Prestige"  },
                { "m2_sr_prestige_need_level",   "Du benötigst mindestens Stufe {0} in „Level“, um ein Prestige durchzuführen." },
                { "m2_sr_prestige_max_rank",     "Du hast bereits den maximalen Prestige-Rang erreicht." },
                { "m2_sr_prestige_confirm_text", "Zum Prestige-Rang {0} aufsteigen?\nAlle {2} Level bekommst du +{1} zusätzliche Attributpunkte." },
                { "m2_sr_prestige_done",         "Prestige-Rang {0} erreicht!" },
                { "m2_sr_prestige_rank",         "Prestige: {0}" },
                { "m2_sr_prestige_need_items",   "Du benötigst {0}× {1}, um ein Prestige durchzuführen." },
                { "m2_sr_prestige_cost_items",   "Prestige hat {0}× {1} verbraucht." },

                { "m2_sr_admin_no_attribute",      "Ohne Attribut" },
                { "m2_sr_admin_no_changes",        "Du hast nichts geändert." },
                { "m2_sr_admin_discard",           "Verwerfen" },
                { "m2_sr_admin_confirm_title",     "Diese Zuordnung für alle Spieler übernehmen?" },
                { "m2_sr_admin_change_attribute",  "{0}: {1} → {2}" },
                { "m2_sr_admin_change_xp_on",      "{0}: gibt Level-XP" },
                { "m2_sr_admin_change_xp_off",     "{0}: gibt keine Level-XP mehr" },
                { "m2_sr_admin_more",              "… und {0} weitere" },
                { "m2_sr_admin_warning",           "Skills, die neu in ein Attribut kommen, verlieren bei allen Spielern ihr bisheriges Level." },
                { "m2_sr_admin_applied",           "Zuordnung übernommen und an alle Spieler verteilt." },
                { "m2_sr_admin_nothing_changed",   "Nichts zu ändern: Die Config entspricht schon dieser Zuordnung." },
                { "m2_sr_admin_not_admin",         "Nur Server-Admins können die Zuordnung ändern." },
                { "m2_sr_admin_sync_failed",       "Die Zuordnung konnte nicht an den Server geschickt werden — nichts wurde geändert. Siehe Log." },
                { "m2_sr_admin_unresolved",        "Nicht erkannt: {0}" },
                { "m2_sr_admin_none",              "–" },
            };

            // Russian table with the same key set. The text does not change with the number passed
            // into a placeholder, so forms such as the bracketed plural ending in
            // m2_sr_apply_dialog_text, or the abbreviated word for levels in
            // m2_sr_prestige_confirm_text, have to read correctly for any count. The guillemets
            // around quoted names are ordinary characters. A literal curly brace is different:
            // under composite formatting it would be read as the start of a placeholder and would
            // have to be doubled.
            Dictionary<string, string> russian_ru = new Dictionary<string, string>
            {
                { "m2_sr_skill_name",      "Уровень"            },
                { "m2_sr_skill_desc",      "Увеличивает Ваши очки атрибутов." },
                { "m2_sr_attr_str_name",   "Сила"               },
                { "m2_sr_attr_str_desc",   "Определяет уровень всех Ваших навыков Силы." },
                { "m2_sr_attr_dex_name",   "Ловкость"           },
                { "m2_sr_attr_dex_desc",   "Определяет уровень всех Ваших навыков Ловкости." },
                { "m2_sr_attr_int_name",   "Интеллект"          },
                { "m2_sr_attr_int_desc",   "Определяет уровень всех Ваших навыков Интеллекта." },
                { "m2_sr_attr_end_name",   "Стойкость"          },
                { "m2_sr_attr_end_desc",   "Определяет уровень всех Ваших навыков Стойкости." },
                { "m2_sr_attr_slot_name",   "Атрибут {0}" },
                { "m2_sr_attr_custom_desc", "Определяет уровень всех Ваших навыков атрибута «{0}»." },
                { "m2_sr_no_points_allocated",   "Вы не распределили ни одного очка." },
                { "m2_sr_apply_dialog_title",    "Применить распределённые очки?" },
                { "m2_sr_apply_dialog_text",     "Распределить {0} очко(ов) по атрибутам?\nУ Вас доступно {1}." },
                { "m2_sr_rebirth_confirm_text",  "Вы действительно хотите сбросить все атрибуты?\nЭто действие необратимо." },
                { "m2_sr_rebirth_need_levels",   "Вам нужно как минимум {0} уровней в навыке «Уровень», чтобы выполнить Перековку." },
                { "m2_sr_rebirth_need_items",    "Вам нужно {0}x {1}, чтобы выполнить Перековку." },
                { "m2_sr_rebirth_cost_levels",   "Перековка поглотила {0} уровней навыка «Уровень»." },
                { "m2_sr_rebirth_cost_items",    "Перековка поглотила {0}x {1}." },
                { "m2_sr_rebirth_done",          "Все атрибуты были сброшены (Перековка)." },
                { "m2_sr_death_loss",            "Вы потеряли {0}% уровня при смерти." },
                { "m2_sr_migration_vanilla_intro",  "SkillsReworked меняет то, как работают Ваши навыки.\nВаши текущие навыки будут сброшены до 0 и пересчитаны в новый Уровень:" },
                { "m2_sr_migration_choice_intro",   "SkillsReworked меняет то, как работают Ваши навыки.\nВаши текущие навыки будут сброшены до 0 и пересчитаны в новый Уровень — выберите способ:" },
                { "m2_sr_migration_legacy_intro",   "SkillsReworked 2.0 переводит Вашего персонажа на новую систему атрибутов.\nВаш Уровень сохраняется:" },
                { "m2_sr_migration_level",          "Уровень {0}" },
                { "m2_sr_migration_method_note",    "Способ расчёта: {0}.\nДругие способы можно выбрать в конфиге, раздел «7 - Character Migration»:\nопыт навыков, высший навык или прогресс по боссам." },
                { "m2_sr_migration_name_xp",        "опыт навыков" },
                { "m2_sr_migration_name_highest",   "высший навык" },
                { "m2_sr_migration_name_boss",      "прогресс по боссам" },
                { "m2_sr_migration_body",           "Каждый Уровень даёт очки для Ваших атрибутов, которые затем определяют уровень Ваших навыков." },
                { "m2_sr_migration_legacy_body",    "Потраченные очки навыков возвращаются, все навыки сбрасываются до 0 — Вы заново распределяете очки по Вашим атрибутам, которые затем определяют уровень Ваших навыков." },
                { "m2_sr_migration_warning",        "Это изменит Вашего персонажа навсегда, отменить это нельзя.\nЕсли Вы не уверены, выйдите и сначала сохраните копию файла персонажа." },
                { "m2_sr_migration_confirm",        "Пересчитать персонажа" },
                { "m2_sr_migration_legacy_confirm", "Перевести персонажа" },
                { "m2_sr_migration_logout",         "Выйти" },
                { "m2_sr_migration_method_xp",      "Опыт навыков (рекомендуется): Уровень {0}" },
                { "m2_sr_migration_method_highest", "Высший навык: Уровень {0}" },
                { "m2_sr_migration_method_boss",    "Прогресс по боссам: Уровень {0}" },
                { "m2_sr_migration_done",           "Персонаж переведён — Ваш Уровень: {0}. Распределите очки в окне навыков." },
                { "m2_sr_btn_apply",             "Применить" },
                { "m2_sr_btn_reset",             "Сброс"    },
                { "m2_sr_btn_rebirth",           "Перековка" },
                { "m2_sr_btn_prestige",          "Возвышение"  },
                { "m2_sr_prestige_need_level",   "Вам нужен как минимум {0} уровень в навыке «Уровень» для Возвышения." },
                { "m2_sr_prestige_max_rank",     "Вы уже достигли максимального ранга Возвышения." },
                { "m2_sr_prestige_confirm_text", "Возвыситься до ранга {0}?\nКаждые {2} ур. Вы будете получать на +{1} очков атрибутов больше." },
                { "m2_sr_prestige_done",         "Достигнут ранг Возвышения {0}!" },
                { "m2_sr_prestige_rank",         "Возвышение: {0}" },
                { "m2_sr_prestige_need_items",   "Вам нужно {0}x {1} для Возвышения." },
                { "m2_sr_prestige_cost_items",   "Возвышение поглотило {0}x {1}." },

                { "m2_sr_admin_no_attribute",      "Без атрибута" },
                { "m2_sr_admin_no_changes",        "Вы ничего не изменили." },
                { "m2_sr_admin_discard",           "Отменить" },
                { "m2_sr_admin_confirm_title",     "Применить это распределение для всех игроков?" },
                { "m2_sr_admin_change_attribute",  "{0}: {1} → {2}" },
                { "m2_sr_admin_change_xp_on",      "{0}: даёт опыт Уровня" },
                { "m2_sr_admin_change_xp_off",     "{0}: больше не даёт опыт Уровня" },
                { "m2_sr_admin_more",              "… и ещё {0}" },
                { "m2_sr_admin_warning",           "Навыки, которые впервые попадают в атрибут, теряют свой текущий уровень у всех игроков." },
                { "m2_sr_admin_applied",           "Распределение применено и отправлено всем игрокам." },
                { "m2_sr_admin_nothing_changed",   "Нечего менять: конфиг уже соответствует этому распределению." },
                { "m2_sr_admin_not_admin",         "Только администраторы сервера могут менять распределение." },
                { "m2_sr_admin_sync_failed",       "Не удалось отправить распределение на сервер — ничего не изменено. См. лог." },
                { "m2_sr_admin_unresolved",        "Не распознано: {0}" },
                { "m2_sr_admin_none",              "–" },
            };

            // Chinese table with the same key set. Several entries use full-width punctuation,
            // such as the colon in m2_sr_admin_change_attribute and m2_sr_admin_change_xp_on. That
            // punctuation is plain text and does not touch the {0}, {1} and {2} indices, so these
            // entries are filled by the same arguments in the same order as their English
            // counterparts. m2_sr_admin_more places its {0} count in the middle of the sentence,
            // and since the index is the same, callers need no per-language handling.
            Dictionary<string, string> chinese_cn = new Dictionary<string, string>
            {
                { "m2_sr_skill_name",      "等级"       },
                { "m2_sr_skill_desc",      "提升你的属性点。" },
                { "m2_sr_attr_str_name",   "力量"       },
                { "m2_sr_attr_str_desc",   "决定你所有力量系技能的等级。" },
                { "m2_sr_attr_dex_name",   "灵巧"       },
                { "m2_sr_attr_dex_desc",   "决定你所有灵巧系技能的等级。" },
                { "m2_sr_attr_int_name",   "智力"       },
                { "m2_sr_attr_int_desc",   "决定你所有智力系技能的等级。" },
                { "m2_sr_attr_end_name",   "耐力"       },
                { "m2_sr_attr_end_desc",   "决定你所有耐力系技能的等级。" },
                { "m2_sr_attr_slot_name",   "属性 {0}" },
                { "m2_sr_attr_custom_desc", "决定你所有{0}系技能的等级。" },
                { "m2_sr_no_points_allocated",   "你还没有分配任何点数。" },
                { "m2_sr_apply_dialog_title",    "应用分配的点数？" },
                { "m2_sr_apply_dialog_text",     "要把 {0} 点花在你的属性上吗？\n你当前有 {1} 点可用。" },
                { "m2_sr_rebirth_confirm_text",  "你确定要重置所有属性吗？\n此操作无法撤销。" },
                { "m2_sr_rebirth_need_levels",   "「等级」技能至少需要 {0} 级才能进行重生。" },
                { "m2_sr_rebirth_need_items",    "你需要 {0}x {1} 才能进行重生。" },
                { "m2_sr_rebirth_cost_levels",   "重生消耗了 {0} 级「等级」技能。" },
                { "m2_sr_rebirth_cost_items",    "重生消耗了 {0}x {1}。" },
                { "m2_sr_rebirth_done",          "所有属性已重置（重生）。" },
                { "m2_sr_death_loss",            "你死亡时损失了 {0}% 的等级。" },
                { "m2_sr_migration_vanilla_intro",  "技能重做会改变你的技能运作方式。\n你当前的技能将重置为 0 并转化为你的新等级：" },
                { "m2_sr_migration_choice_intro",   "技能重做会改变你的技能运作方式。\n你当前的技能将重置为 0 并转化为新等级——请选择方式：" },
                { "m2_sr_migration_legacy_intro",   "技能重做 2.0 会把你的角色迁移到新的属性系统。\n你的等级将被保留：" },
                { "m2_sr_migration_level",          "等级 {0}" },
                { "m2_sr_migration_method_note",    "按 {0} 计算。\n可在配置的「7 - Character Migration」部分选择其他换算方式：\n技能经验、最高技能或首领进度。" },
                { "m2_sr_migration_name_xp",        "技能经验" },
                { "m2_sr_migration_name_highest",   "最高技能" },
                { "m2_sr_migration_name_boss",      "首领进度" },
                { "m2_sr_migration_body",           "每升一级都会获得属性点数，再由这些属性决定你的技能等级。" },
                { "m2_sr_migration_legacy_body",    "你已花费的技能点会退回，所有技能重置为 0——你将点数重新投入到属性上，而这些属性再决定你的技能等级。" },
                { "m2_sr_migration_warning",        "这会永久改变你的角色，无法撤销。\n如果你不确定，请先退出登录并备份你的角色文件。" },
                { "m2_sr_migration_confirm",        "转化我的角色" },
                { "m2_sr_migration_legacy_confirm", "迁移我的角色" },
                { "m2_sr_migration_logout",         "退出登录" },
                { "m2_sr_migration_method_xp",      "技能经验（推荐）：等级 {0}" },
                { "m2_sr_migration_method_highest", "最高技能：等级 {0}" },
                { "m2_sr_migration_method_boss",    "首领进度：等级 {0}" },
                { "m2_sr_migration_done",           "角色已转化——你现在是等级 {0}。请在技能窗口里分配你的点数。" },
                { "m2_sr_btn_apply",             "应用"     },
                { "m2_sr_btn_reset",             "重置"     },
                { "m2_sr_btn_rebirth",           "重生"     },
                { "m2_sr_btn_prestige",          "转生"  },
                { "m2_sr_prestige_need_level",   "「等级」技能至少需要 {0} 级才能转生。" },
                { "m2_sr_prestige_max_rank",     "你已经达到了最高转生阶位。" },
                { "m2_sr_prestige_confirm_text", "要转生到第 {0} 阶吗？\n每 {2} 级你会额外获得 +{1} 点属性点。" },
                { "m2_sr_prestige_done",         "已达到转生 {0}！" },
                { "m2_sr_prestige_rank",         "转生：{0}" },
                { "m2_sr_prestige_need_items",   "你需要 {0}x {1} 才能转生。" },
                { "m2_sr_prestige_cost_items",   "转生消耗了 {0}x {1}。" },

                { "m2_sr_admin_no_attribute",      "无属性" },
                { "m2_sr_admin_no_changes",        "你没有做任何更改。" },
                { "m2_sr_admin_discard",           "放弃" },
                { "m2_sr_admin_confirm_title",     "为所有玩家应用此分配？" },
                { "m2_sr_admin_change_attribute",  "{0}：{1} → {2}" },
                { "m2_sr_admin_change_xp_on",      "{0}：提供等级经验" },
                { "m2_sr_admin_change_xp_off",     "{0}：不再提供等级经验" },
                { "m2_sr_admin_more",              "……还有 {0} 项" },
                { "m2_sr_admin_warning",           "新加入某个属性的技能会让所有玩家失去其当前等级。" },
                { "m2_sr_admin_applied",           "分配已应用并发送给所有玩家。" },
                { "m2_sr_admin_nothing_changed",   "无需更改：配置已经是这样。" },
                { "m2_sr_admin_not_admin",         "只有服务器管理员才能更改分配。" },
                { "m2_sr_admin_sync_failed",       "无法将分配发送到服务器——没有做任何更改。请查看日志。" },
                { "m2_sr_admin_unresolved",        "无法识别：{0}" },
                { "m2_sr_admin_none",              "–" },
            };

            // Registration starts only after all four tables are fully built. An exception while
            // building any of them therefore leaves no language registered by this method, rather
            // than some registered and some not. The first argument is the language name Jotunn
            // files the dictionary under, so its spelling has to match the name of the game
            // language the table is meant for. A misspelled name would register the table without
            // error, but it would not be filed under that game language.
            localization.AddTranslation("English", english_en);
            // Each call adds a separate table under its own language name, so the order of these
            // four calls does not decide which text a language shows. The extra space before
            // german_de only lines the arguments up with the neighbouring calls. German uses the
            // same localization object as English, which keeps every table in one place.
            localization.AddTranslation("German",  german_de);
            // A key absent from one of these tables gets no entry for that language from this
            // method. What the game displays in its place is left to the localization system, not
            // to this code. The Russian table relies, like the others, on the callers using the
            // same keys and supplying the same number of arguments as in English.
            localization.AddTranslation("Russian", russian_ru);
            // Chinese is registered last. Adding a fifth language means building another
            // dictionary above with the same keys and placeholder indices as the English table,
            // then adding one more AddTranslation call here with that language's name, placed
            // after the tables are built so the same all-or-nothing behaviour holds.
            localization.AddTranslation("Chinese", chinese_cn);
        }
    }
}
