/*
 * Maps JSON property names to lowercase, so WindowSettings becomes windowsettings.
 */
using System.Text.Json;

public class LowercaseNamingPolicy : JsonNamingPolicy
{
    public override string ConvertName(string name)
    {
        // 모두 소문자로 변환
        return name.ToLower();
    }
}
