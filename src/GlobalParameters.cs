/*
 * Collects string constants for options, CRT effect settings, save data and a help flag, plus FMOD
 * bus paths and default volume levels. Nothing here runs; the class only names values so that
 * every user refers to the same string.
 */
using UnityEngine;

public class GlobalParameters
{
    /* OPTIONS */
    public const string OPTIONS_BUTTONS_HELP        = "BUTTONS_HELP";
    public const string OPTIONS_VIBRATION           = "VIBRATION_ON_";
    public const string OPTIONS_SOUND_VOL           = "FX_VOL";
    public const string OPTIONS_MUSIC_VOL           = "M_VOL";
    public const string OPTIONS_QUALITY             = "QUALITY";
    public const string OPTIONS_FULLSCREEN          = "FULLSSCREEN";
    public const string OPTIONS_VSYNC               = "VSYNC";
    public const string OPTIONS_SCREEN_H            = "SCREEN_H";
    public const string OPTIONS_SCREEN_V            = "SCREEN_V";
    public const string OPTIONS_SCREEN_REFRESH      = "SCREEN_REFRESH";
    public const string OPTIONS_LANGUAGE            = "LANG";
    /* CRT */
    public const string CRT_ENABLED                  = "CRT_ENABLED";
    public const string CRT_PRESET_ID                = "CRT_PRESET_ID";
    public const string CRT_PRESET_INITIAL           = "CRT_PRESET_INITIAL";
    public const string CRT_PHOSPHOR_ENABLED         = "CRT_PHOSPHOR_ENABLED";
    public const string CRT_PHOSPHOR_TEXTURE         = "CRT_PHOSHOR_TEXTURE";             //mustn't be the path
    public const string CRT_PHOSPHOR_TEXTURE_SCALE   = "CRT_PHOSPHOR_TEXTURE_SCALE";
    public const string CRT_PHOSPHOR_GAIN            = "CRT_PHOSPHOR_GAIN";
    public const string CRT_PHOSPHOR_WEIGHT          = "CRT_PHOSPHOR_WEIGHT";
    public const string CRT_PHOSPHOR_BLOOM_ENABLED   = "CRT_PHOSPHOR_BLOOM_ENABLED";
    public const string CRT_PHOSPHOR_BLOOM_OFFSET_X  = "CRT_PHOSPHOR_BLOOM_OFFSET_X";
    public const string CRT_PHOSPHOR_BLOOM_OFFSET_Y  = "CRT_PHOSPHOR_BLOOM_OFFSET_Y";
    public const string CRT_PHOSPHOR_BLOOM_GAIN      = "CRT_PHOSPHOR_BLOOM_GAIN";
    public const string CRT_BLEEDING_ENABLED         = "CRT_BLEEDING_ENABLED";
    public const string CRT_BLEEDING_OFFSET          = "CRT_BLEEDING_OFFSET";
    public const string CRT_BLEEDING_GAIN            = "CRT_BLEEDING_GAIN";
    public const string CRT_BLEEDING_GAIN_R          = "CRT_BLEEDING_GAIN_R";
    public const string CRT_BLEEDING_GAIN_G          = "CRT_BLEEDING_GAIN_G";
    public const string CRT_BLEEDING_GAIN_B          = "CRT_BLEEDING_GAIN_B";
    public const string CRT_SCANLINES_ENABLED        = "CRT_SCANLINES_ENABLED";
    public const string CRT_SCANLINES_SCALE          = "CRT_SCANLINES_SCALE";
    public const string CRT_SCANLINES_WEIGHT         = "CRT_SCANLINES_WEIGHT";
    public const string CRT_SCANLINES_TEXURE         = "CRT_SCANLINES_TEXTURE";            //mustn't be the path

    /* SAVE */
    public const string GAME_MODE                   = "GameMode";
    public const string GAME_DIFFICULTY             = "GameDifficulty";

    /* HELP */
    public const string HELP_VEHICLE_UI_SHOWN       = "HELP_VEHICLE_UI_SHOWN";

    /* FMOD */
    public const string FMOD_FX_BUS_ID = "bus:/InGame";
    public const string FMOD_MUSIC_BUS_ID = "bus:/Music";
    public const float DEFAULT_FX_VOLUME = 0.7f;
    public const float DEFAULT_MUSIC_VOLUME = 0.7f;
}
