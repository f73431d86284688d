using System.Collections.Generic;

namespace IxvoTia
{
    /* One table section: optional header title plus its rows (calls or schedules). */
    public sealed record ActivitySection(string title, List<ActivityRow> rows);
}
