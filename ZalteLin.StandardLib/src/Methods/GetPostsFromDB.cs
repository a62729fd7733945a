/*
 * Expands a PostScheduling's recurrence rules into concrete send times, and tests whether a post
 * is due at a given moment. Every method first turns the rule arrays into plain sets: months 1 to
 * 12, weeks of the month 1 to 6, weekday numbers with Sunday as 0, and times of day. An empty
 * month, week or weekday rule means all values, but an empty time list yields nothing. The
 * GetDateTimes overloads then step forward a day at a time, jumping over months not allowed. On
 * each day whose month, week and weekday all match, they add every time not already listed. They
 * differ only in where the walk starts and stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalteLin.StandardLib.Models.API;

namespace ZalteLin.StandardLib.Methods
{
    public static class GetPostsFromDB
    {
        /// <summary>
        /// Lists send times from the post's first send (start plus the first time of day), which is
        /// always included, up to timeLimit past it. For example, a start at midnight with times
        /// 09:00 and 17:00 gives a first send at 09:00 and an end at 09:00 plus timeLimit.
        /// </summary>
        public static DateTime[] GetDateTimes(PostScheduling post, TimeSpan timeLimit)
        {
            var dates = new List<DateTime>();
            int[] months = GetMonthArray(post.jS_PostYears);
            int[] distinctWeek = GetWeekArray(post.jS_PostMonths);
            int[] distinctDay = GetDayArray(post.jS_PostWeeks);
            var time = GetTimeArray(post.jS_PostDays);

            if (time == null || time.Length == 0)
            {
                return new DateTime[0];
            }

            var checkTime = post.jS_Post.startTime;

            DateTime currentdate = checkTime;
            checkTime = checkTime.Add(time[0]);
            var timeEnd = checkTime.Add(timeLimit);

            dates.Add(checkTime);

            while (currentdate < timeEnd)
            {
                while (!IsValidMonth(currentdate, months))
                {
                    // Jumps to the first of the next month at midnight, so a skipped month costs
                    // one step rather than one per day.
                    currentdate = new DateTime(currentdate.Year, currentdate.Month, 1);
                    currentdate = currentdate.AddMonths(1);
                }
                // The valid month skipped to can start past the window.
                if (currentdate >= timeEnd)
                    break;

                if (IsValidDate(currentdate, months, distinctWeek, distinctDay))
                {
                    for (int g = 0; g < time.Length; g++)
                    {

                        // The day is cut back to midnight before each time is added, so each time
                        // is added to the day and not to the previous time.
                        currentdate = new DateTime(currentdate.Year, currentdate.Month, currentdate.Day);
                        currentdate = currentdate.Add(time[g]);
                        // Keeps only times from the post start to the limit, without repeats such as
                        // the first send found again.
                        if (currentdate >= post.jS_Post.startTime && currentdate <= timeEnd && !dates.Contains(currentdate))
                        {
                            dates.Add(currentdate);
                        }
                    }
                }

                currentdate = currentdate.AddDays(1);
            }

            return dates.ToArray();
        }

        /// <summary>
        /// Lists send times until remainingOccurences more have been found past the first send, or
        /// the post's end is reached.
        /// </summary>
        public static DateTime[] GetDateTimes(PostScheduling post)
        {
            var dates = new List<DateTime>();
            int[] months = GetMonthArray(post.jS_PostYears);
            int[] distinctWeek = GetWeekArray(post.jS_PostMonths);
            int[] distinctDay = GetDayArray(post.jS_PostWeeks);
            var time = GetTimeArray(post.jS_PostDays);

            if (time == null || time.Length == 0)
            {
                return new DateTime[0];
            }

            var checkTime = post.jS_Post.startTime;

            DateTime currentdate = checkTime;
            checkTime = checkTime.Add(time[0]);
            var postCount = 0;

            // remainingOccurences counts sends after the first one. With 2 remaining, a midnight
            // start and times 09:00 and 17:00 on allowed days, the result is 09:00 and 17:00 on
            // the first day and 09:00 on the next.
            var remaningReq = post.jS_Post.remainingOccurences;

            dates.Add(checkTime);

            // Stops at remaining new times (none when remaining is 0 or less), or at the post's end
            // when the rules give no more dates.
            while (postCount < remaningReq && currentdate <= post.jS_Post.endTime)
            {
                while (!IsValidMonth(currentdate, months))
                {
                    currentdate = new DateTime(currentdate.Year, currentdate.Month, 1);
                    currentdate = currentdate.AddMonths(1);
                }

                if (IsValidDate(currentdate, months, distinctWeek, distinctDay))
                {
                    // The count is also checked for each time, so the walk stops partway through a
                    // day once enough times are found.
                    for (int g = 0; g < time.Length && postCount < remaningReq; g++)
                    {
                        currentdate = new DateTime(currentdate.Year, currentdate.Month, currentdate.Day);
                        currentdate = currentdate.Add(time[g]);
                        if (currentdate >= post.jS_Post.startTime && currentdate <= post.jS_Post.endTime && !dates.Contains(currentdate))
                        {
                            dates.Add(currentdate);
                            postCount++;
                        }
                    }
                }

                currentdate = currentdate.AddDays(1);
            }

            return dates.ToArray();
        }

        /// <summary>
        /// Extension method that lists send times in a window. The window opens at midnight of
        /// checkStartTime's day, or at the post's start if later, and closes timeLimit after
        /// checkStartTime itself, or at the post's end if earlier. For example, a check at 14:00
        /// with a one day limit covers today's midnight to 14:00 tomorrow, so today's earlier times
        /// are included. Unlike the other overloads, no first send is added up front.
        /// </summary>
        public static DateTime[] GetDateTimes(this PostScheduling post, TimeSpan timeLimit, DateTime checkStartTime)
        {
            var dates = new List<DateTime>();
            int[] months = GetMonthArray(post.jS_PostYears);
            int[] distinctWeek = GetWeekArray(post.jS_PostMonths);
            int[] distinctDay = GetDayArray(post.jS_PostWeeks);
            var time = GetTimeArray(post.jS_PostDays);

            if (time == null || time.Length == 0)
            {
                return new DateTime[0];
            }

            var checkTime = new DateTime(checkStartTime.Year, checkStartTime.Month, checkStartTime.Day);
            var firstTime = checkTime;

            if (checkTime < post.jS_Post.startTime)
                firstTime = post.jS_Post.startTime;

            var timeEnd = checkStartTime.Add(timeLimit);
            if (checkStartTime.Add(timeLimit) > post.jS_Post.endTime)
                timeEnd = post.jS_Post.endTime;

            DateTime currentdate = firstTime;

            while (currentdate < timeEnd)
            {
                while (!IsValidMonth(currentdate, months))
                {
                    currentdate = new DateTime(currentdate.Year, currentdate.Month, 1);
                    currentdate = currentdate.AddMonths(1);
                }
                // The valid month skipped to can start past the window.
                if (currentdate >= timeEnd)
                    break;

                if (IsValidDate(currentdate, months, distinctWeek, distinctDay))
                {
                    for (int g = 0; g < time.Length; g++)
                    {

                        currentdate = new DateTime(currentdate.Year, currentdate.Month, currentdate.Day);
                        currentdate = currentdate.Add(time[g]);
                        // Only times inside the window are kept.
                        if (currentdate >= firstTime && currentdate <= timeEnd && !dates.Contains(currentdate))
                        {
                            dates.Add(currentdate);
                        }
                    }
                }

                currentdate = currentdate.AddDays(1);
            }

            return dates.ToArray();
        }

        /// <summary>
        /// True when checkDate's month, week of the month and weekday are all allowed and any post
        /// time lies within timeLimit of its time of day, earlier or later. An empty time list
        /// gives false.
        /// </summary>
        public static bool GetPostGoingOut(PostScheduling post, DateTime checkDate, TimeSpan timeLimit)
        {
            int month = checkDate.Month;
            int week = GetWeekOfMonth(checkDate);
            int day = (int)checkDate.DayOfWeek;

            // Example: a check at 08:30 with a one hour limit matches post times from 07:30 to 09:30.
            var time = checkDate.TimeOfDay;
            int[] months = GetMonthArray(post.jS_PostYears);
            int[] distinctWeek = GetWeekArray(post.jS_PostMonths);
            int[] distinctDay = GetDayArray(post.jS_PostWeeks);
            var postTimes = GetTimeArray(post.jS_PostDays);
            bool retVal = false;

            if (months.Contains(month) &&
                distinctWeek.Contains(week) &&
                distinctDay.Contains(day) &&
                postTimes.Any(t => (t - time).Duration() <= timeLimit))
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Month-only check used to skip whole months before testing single days.
        /// </summary>
        static bool IsValidMonth(DateTime checkTime, int[] oMonthArray)
        {
            return oMonthArray.Contains(checkTime.Month);
        }

        /// <summary>
        /// A day matches only when its month, week of the month and weekday are all in their sets.
        /// </summary>
        static bool IsValidDate(DateTime date, int[] months, int[] weeks, int[] days)
        {
            bool isValidMonth = false;
            bool isValidWeek = false;
            bool isValidDay = false;

            if (months.Contains(date.Month))
                isValidMonth = true;

            if (weeks.Contains(GetWeekOfMonth(date)))
                isValidWeek = true;

            if (days.Contains((int)date.DayOfWeek))
                isValidDay = true;

            if(isValidMonth == true)
            {
                if (isValidWeek == true)
                {
                    if (isValidDay == true)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Moves the date forward to the Saturday that ends its Sunday-to-Saturday week, then
        /// counts whole 7-day spans from the 1st and adds 1. For a month starting on a Wednesday,
        /// the 1st moves to Saturday the 4th, 3 days on, giving week 1; Sunday the 5th moves to
        /// Saturday the 11th, 10 days on, giving week 2. That Saturday may fall in the next month
        /// but still counts from this month's 1st, so results run from 1 to 6.
        /// </summary>
        static int GetWeekOfMonth(DateTime date)
        {
            DateTime beginningOfMonth = new DateTime(date.Year, date.Month, 1);

            while (date.Date.AddDays(1).DayOfWeek != DayOfWeek.Sunday)
                date = date.AddDays(1);

            return (int)Math.Truncate(date.Subtract(beginningOfMonth).TotalDays / 7d) + 1;
        }

        /// <summary>
        /// Copies each day's postTime. An empty input gives an empty array, which GetDateTimes
        /// turns into no send times and GetPostGoingOut into false.
        /// </summary>
        static TimeSpan[] GetTimeArray(JS_PostDay[] postDay)
        {
            TimeSpan[] postTime = new TimeSpan[postDay.Length];

            for (int i = 0; i < postTime.Length; i++)
            {
                postTime[i] = postDay[i].postTime;
            }
            return postTime;
        }

        /// <summary>
        /// Weekday values are used as stored and compared with DayOfWeek, where Sunday is 0; no
        /// entries means all seven days.
        /// </summary>
        static int[] GetDayArray(JS_PostWeek[] postWeek)
        {
            int[] postDays = new int[postWeek.Length];

            for (int i = 0; i < postDays.Length; i++)
            {

                postDays[i] = postWeek[i].postDay;
            }

            if (postWeek.Length == 0)
            {
                postDays = new int[7];

                for (int i = 0; i < postDays.Length; i++)
                {
                    postDays[i] = i;
                }
            }

            return postDays;
        }

        /// <summary>
        /// Stored weeks are zero based and GetWeekOfMonth is one based, hence the +1; no entries
        /// means weeks 1 to 6.
        /// </summary>
        static int[] GetWeekArray(JS_PostMonth[] postMonth)
        {
            int[] postWeek = new int[postMonth.Length];

            for (int i = 0; i < postWeek.Length; i++)
            {

                postWeek[i] = postMonth[i].postWeek + 1;
            }

            if (postMonth.Length == 0)
            {
                postWeek = new int[6];

                for (int i = 0; i < postWeek.Length; i++)
                {

                    postWeek[i] = i + 1;
                }
            }

            return postWeek;
        }

        /// <summary>
        /// Stored months are zero based and DateTime.Month runs 1 to 12, hence the +1; no entries
        /// means all twelve months.
        /// </summary>
        static int[] GetMonthArray(JS_PostYear[] postYear)
        {
            int[] postMonths = new int[postYear.Length];

            for (int i = 0; i < postMonths.Length; i++)
            {

                postMonths[i] = postYear[i].postMonth + 1;
            }

            if (postYear.Length == 0)
            {
                postMonths = new int[12];

                for (int i = 0; i < 12; i++)
                {
                    postMonths[i] = i+1;
                }
            }

            return postMonths;
        }
    }
}
