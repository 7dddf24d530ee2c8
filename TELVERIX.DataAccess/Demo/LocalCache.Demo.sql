-- Rows of the demo database LocalCache.Demo.db (see "Demo database" in README.md).
-- Run on a file whose empty tables come from StandardQueryBase.InitAsync: sqlite3 LocalCache.Demo.db < LocalCache.Demo.sql
-- Dates are .NET ticks of UTC times, as sqlite-net stores DateTime with storeDateTimeAsTicks = true.

INSERT INTO UserInfo (Id, Name, GivenName, FamilyName, Picture, Gender, Locale) VALUES
('demo-user-0001', 'Demo User', 'Demo', 'User', NULL, NULL, 'en');

-- Subscriptions: TotalItemCount is the number of uploads stored below for the channel.
INSERT INTO Subscription (Id, Title, Description, PublishedAt, ThumbnailDefault, ThumbnailMedium, ThumbnailHigh, TotalItemCount, NewItemCount, ChannelId) VALUES
('demo-subscription-01', 'Kitchen Basics', 'Simple home cooking, one technique at a time.', 638094096000000000, NULL, NULL, NULL, 5, 1, 'UCdemoKitchenBasics00001'), -- 2023-01-15 20:00
('demo-subscription-02', 'Trail Notes', 'Trail running for beginners and the curious.', 638213328000000000, NULL, NULL, NULL, 4, 0, 'UCdemoTrailNotes00000001'), -- 2023-06-02 20:00
('demo-subscription-03', 'Pixel Workshop', 'Pixel art lessons for small games.', 638431920000000000, NULL, NULL, NULL, 3, 0, 'UCdemoPixelWorkshop00001'); -- 2024-02-10 20:00

-- Channels: Id and ChannelId are both the channel id, as GetChannelInfoQuery maps them.
INSERT INTO ChannelInfo (Id, ChannelId, Title, Description, PublishedAt, ThumbnailDefault, ThumbnailMedium, ThumbnailHigh, ViewCount, SubscriberCount, VideoCount, Keywords, UploadedVideoPlaylistId) VALUES
('UCdemoKitchenBasics00001', 'UCdemoKitchenBasics00001', 'Kitchen Basics', 'Simple home cooking, one technique at a time.', 636881544000000000, NULL, NULL, NULL, 48210, 1250, 5, 'cooking recipes "quick meals" "Kitchen Basics"', 'UUdemoKitchenBasics00001'), -- 2019-03-14 10:00
('UCdemoTrailNotes00000001', 'UCdemoTrailNotes00000001', 'Trail Notes', 'Trail running for beginners and the curious.', 637336008000000000, NULL, NULL, NULL, 20544, 610, 4, 'running trail hiking outdoors', 'UUdemoTrailNotes00000001'), -- 2020-08-21 10:00
('UCdemoPixelWorkshop00001', 'UCdemoPixelWorkshop00001', 'Pixel Workshop', 'Pixel art lessons for small games.', 637714440000000000, NULL, NULL, NULL, 9873, 402, 3, '"pixel art" gamedev tutorials', 'UUdemoPixelWorkshop00001'); -- 2021-11-02 10:00

-- Uploads, one row per video, PlaylistId being the channel's uploads playlist.
INSERT INTO Video (Id, Title, Description, PublishedAt, ThumbnailDefault, ThumbnailMedium, ThumbnailHigh, ChannelTitle, PlaylistId) VALUES
('demoKB00001', 'Knife skills in ten minutes', 'Holding the knife, the claw grip, three basic cuts.', 638501760000000000, NULL, NULL, NULL, 'Kitchen Basics', 'UUdemoKitchenBasics00001'), -- 2024-05-01 16:00
('demoTN00001', 'Choosing your first trail shoes', 'Grip, drop and fit, without the marketing.', 638502318000000000, NULL, NULL, NULL, 'Trail Notes', 'UUdemoTrailNotes00000001'), -- 2024-05-02 07:30
('demoKB00002', 'Perfect rice every time', 'The absorption method, step by step.', 638503488000000000, NULL, NULL, NULL, 'Kitchen Basics', 'UUdemoKitchenBasics00001'), -- 2024-05-03 16:00
('demoPW00001', 'Drawing a 16x16 sprite', 'From silhouette to shading on a tiny canvas.', 638504460000000000, NULL, NULL, NULL, 'Pixel Workshop', 'UUdemoPixelWorkshop00001'), -- 2024-05-04 19:00
('demoTN00002', 'Uphill technique', 'Short steps, hands on knees, and when to walk.', 638504910000000000, NULL, NULL, NULL, 'Trail Notes', 'UUdemoTrailNotes00000001'), -- 2024-05-05 07:30
('demoKB00003', 'Three weeknight pasta sauces', 'Tomato, garlic and oil, and a quick cream sauce.', 638506080000000000, NULL, NULL, NULL, 'Kitchen Basics', 'UUdemoKitchenBasics00001'), -- 2024-05-06 16:00
('demoPW00002', 'Palettes with few colours', 'Picking eight colours that work together.', 638507052000000000, NULL, NULL, NULL, 'Pixel Workshop', 'UUdemoPixelWorkshop00001'), -- 2024-05-07 19:00
('demoTN00003', 'What to carry on a long run', 'Water, food, a layer and a phone.', 638507502000000000, NULL, NULL, NULL, 'Trail Notes', 'UUdemoTrailNotes00000001'), -- 2024-05-08 07:30
('demoKB00004', 'Roasting vegetables', 'Heat, oil and space on the tray.', 638508672000000000, NULL, NULL, NULL, 'Kitchen Basics', 'UUdemoKitchenBasics00001'), -- 2024-05-09 16:00
('demoPW00003', 'Animating a walk cycle', 'Four frames, then eight, for a small character.', 638509644000000000, NULL, NULL, NULL, 'Pixel Workshop', 'UUdemoPixelWorkshop00001'), -- 2024-05-10 19:00
('demoTN00004', 'Recovery week', 'Why and how to run less for a week.', 638510094000000000, NULL, NULL, NULL, 'Trail Notes', 'UUdemoTrailNotes00000001'), -- 2024-05-11 07:30
('demoKB00005', 'Bread without a mixer', 'A no-knead loaf in a cast iron pot.', 638511264000000000, NULL, NULL, NULL, 'Kitchen Basics', 'UUdemoKitchenBasics00001'); -- 2024-05-12 16:00

-- Seen videos: Id is the video id. Kitchen Basics 2 of 5, Trail Notes 4 of 4, Pixel Workshop none.
INSERT INTO SeenVideo (Id, ChannelId) VALUES
('demoKB00001', 'UCdemoKitchenBasics00001'),
('demoKB00002', 'UCdemoKitchenBasics00001'),
('demoTN00001', 'UCdemoTrailNotes00000001'),
('demoTN00002', 'UCdemoTrailNotes00000001'),
('demoTN00003', 'UCdemoTrailNotes00000001'),
('demoTN00004', 'UCdemoTrailNotes00000001');

-- Home summary as CreateInfoOnHomeQuery computes it: Id = channel id, VideoAlreadyWatched = seen count,
-- VideoLeftToWatch = TotalItemCount - seen, ImagePosterUrl = ThumbnailHigh, LastActionTime left unset (0).
INSERT INTO InfoOnHome (Id, VideoLeftToWatch, VideoAlreadyWatched, LastActionTime, ImagePosterUrl, Title) VALUES
('UCdemoKitchenBasics00001', 3, 2, 0, NULL, 'Kitchen Basics'),
('UCdemoTrailNotes00000001', 0, 4, 0, NULL, 'Trail Notes'),
('UCdemoPixelWorkshop00001', 3, 0, 0, NULL, 'Pixel Workshop');
