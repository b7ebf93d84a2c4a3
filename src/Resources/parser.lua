-- Stream links of a video from the video site's watch page: the page's ytInitialPlayerResponse lists the muxed
-- formats. parse_media(vid) returns the number of links, a table format tag -> URL, and an error message.
function parse_media(vid)
	local links, n = {}, 0
	local page = IO.fetch_url(SITE .. '/watch?v=' .. vid)
	local js = Re.re_search_by_group(page, 'ytInitialPlayerResponse\\s*=\\s*(\\{.*?\\});\\s*</script>', 1)
	if not js then return 0, links, 'reason=No player response on the watch page' end
	local map = Json.to_json_map(js)
	for i = 0, math.huge do
		local f = 'streamingData.formats[' .. i .. ']'
		local tag = Json.read_value_on_path(map, f .. '.itag')
		if not tag then break end
		local url = Json.read_value_on_path(map, f .. '.url')
		if url then links[tag], n = url, n + 1 end
	end
	if n > 0 then return n, links, nil end
	return 0, links, 'reason=' .. (Json.read_value_on_path(map, 'playabilityStatus.reason') or 'No stream links')
end
