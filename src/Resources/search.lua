-- Search through the video site's results page (/results): each function takes the query and a pager token
-- (the query string of a pager link, or nil for the first page) and returns a table shaped as YtbSearchResult.
local SAFE = 'PREF=f2=8000000' -- the site's safe-search cookie
local TIMES = { Today = 'today', ThisWeek = 'week', ThisMonth = 'month', ThisYear = 'year' }

local read = {
	video = function(n)
		local meta = all_of(n, '.yt-lockup-meta-info li')
		return { vid = Ytb.extract_video_id(attr_at(n, 'a.yt-uix-tile-link', 'href')), title = text_at(n, 'a.yt-uix-tile-link'),
			desc = text_at(n, '.yt-lockup-description'), duration = Ytb.extract_duration(text_at(n, '.video-time')),
			uploadTime = meta[1] and Hap.text_of(meta[1]), viewCount = Ytb.extract_counter(meta[2] and Hap.text_of(meta[2])),
			userLink = attr_at(n, '.yt-lockup-byline a', 'href'), userName = text_at(n, '.yt-lockup-byline a') }
	end,
	channel = function(n)
		local meta = all_of(n, '.yt-lockup-meta-info li')
		return { link = attr_at(n, 'a.yt-uix-tile-link', 'href'), title = text_at(n, 'a.yt-uix-tile-link'), desc = text_at(n, '.yt-lockup-description'),
			videoCount = Ytb.extract_counter(meta[1] and Hap.text_of(meta[1])), subscrCount = Ytb.extract_counter(meta[2] and Hap.text_of(meta[2])),
			thumb = attr_at(n, 'img', 'src') }
	end,
	playlist = function(n)
		return { id = Ytb.extract_playlist_id(attr_at(n, 'a.yt-uix-tile-link', 'href')), title = text_at(n, 'a.yt-uix-tile-link'),
			userLink = attr_at(n, '.yt-lockup-byline a', 'href'), userName = text_at(n, '.yt-lockup-byline a'),
			itemCount = Ytb.extract_counter(text_at(n, '.formatted-video-count-label')), thumb = attr_at(n, 'img', 'src') }
	end
}

local function search(kind, q, token, cookie, extra)
	local list, r = {}, { pagerTokens = {} }
	r[kind .. 's'] = list
	if not token and (q == nil or q == '') then return r end
	local query = token or ('search_query=' .. IO.url_encode(q) .. '&filter=' .. kind .. (extra or ''))
	local doc = Hap.from_html(IO.fetch_url_with_cookie(SITE .. '/results?' .. query, cookie))
	for _, n in ipairs(all_of(doc, '.yt-lockup-' .. kind)) do list[#list + 1] = read[kind](n) end
	for _, a in ipairs(all_of(doc, '.search-pager a')) do
		r.pagerTokens[#r.pagerTokens + 1] = { title = Hap.text_of(a), token = Ytb.extract_search_token(Hap.attr_of(a, 'href')) }
	end
	return r
end

local function upload(time) return TIMES[time] and '&upload_date=' .. TIMES[time] end

function search_video(q, token, time) return search('video', q, token, nil, upload(time)) end
function safe_search_video(q, token, time) return search('video', q, token, SAFE, upload(time)) end
function search_playlist(q, token) return search('playlist', q, token) end
function safe_search_playlist(q, token) return search('playlist', q, token, SAFE) end
function search_channel(q, token) return search('channel', q, token) end
function safe_search_channel(q, token) return search('channel', q, token, SAFE) end
